/*
 * Wraps the InGame MsgIcon component; CreateInstance asks the package for it and ConstructFromXML
 * stores its first controller and first child image.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_MsgIcon : GComponent
    {
        public Controller m_Kind;
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g7byevwh";

        public UI_MsgIcon()
        {
        }

        public static UI_MsgIcon CreateInstance()
        {
            return (UI_MsgIcon)UIPackage.CreateObject("InGame", "MsgIcon");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The component must have at least one controller, or this index lookup fails while
            // the component is being built.
            m_Kind = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
