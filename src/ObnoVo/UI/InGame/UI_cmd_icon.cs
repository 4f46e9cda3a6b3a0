/*
 * Binds the InGame package's cmd_icon button. ConstructFromXML runs the base GButton setup first,
 * then stores one controller, an image, an icon loader and a title field by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_cmd_icon : GButton
    {
        public Controller m_button;
        public GImage m_n68;
        public GLoader m_icon;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7qah58s";

        public UI_cmd_icon()
        {
        }

        public static UI_cmd_icon CreateInstance()
        {
            // This throws InvalidCastException unless the object built for cmd_icon is a
            // UI_cmd_icon.
            return (UI_cmd_icon)UIPackage.CreateObject("InGame", "cmd_icon");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n68 = (GImage)GetChildAt(0);
            // The loader at slot 1 comes before the title at slot 2, so inserting a child ahead of
            // either breaks both casts.
            m_icon = (GLoader)GetChildAt(1);
            m_title = (GTextField)GetChildAt(2);
        }
    }
}
