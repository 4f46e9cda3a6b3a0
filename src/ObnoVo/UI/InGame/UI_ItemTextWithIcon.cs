/*
 * FairyGUI label class for the InGame package's ItemTextWithIcon component, created through
 * CreateInstance. ConstructFromXML binds a loader at child 0 and a title text field at child 1.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ItemTextWithIcon : GLabel
    {
        public GLoader m_icon;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7zkry9m";

        public UI_ItemTextWithIcon()
        {
        }

        public static UI_ItemTextWithIcon CreateInstance()
        {
            return (UI_ItemTextWithIcon)UIPackage.CreateObject("InGame", "ItemTextWithIcon");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The casts require the layout to keep the loader first and the text field second.
            m_icon = (GLoader)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
