/*
 * Wraps the InGame NickItem component, a pair of UI_BntNickItem children plus a controller, bound
 * to fields in ConstructFromXML after the base build.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_NickItem : GComponent
    {
        public Controller m_Dir;
        public UI_BntNickItem m_left;
        public UI_BntNickItem m_right;

        public const string URL = "ui://0xrxw6g7d95wls";

        public UI_NickItem()
        {
        }

        public static UI_NickItem CreateInstance()
        {
            return (UI_NickItem)UIPackage.CreateObject("InGame", "NickItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Dir = GetControllerAt(0);
            // Both children must be built as UI_BntNickItem, or these casts throw when the
            // component is constructed.
            m_left = (UI_BntNickItem)GetChildAt(0);
            m_right = (UI_BntNickItem)GetChildAt(1);
        }
    }
}
