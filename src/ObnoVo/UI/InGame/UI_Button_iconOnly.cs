/*
 * Binds the InGame package's Button_iconOnly button, holding one controller and a single icon
 * loader. ConstructFromXML fills both by index once the base GButton has built them.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_iconOnly : GButton
    {
        public Controller m_button;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7q3f724";

        public UI_Button_iconOnly()
        {
        }

        public static UI_Button_iconOnly CreateInstance()
        {
            // This throws InvalidCastException unless the built object is a UI_Button_iconOnly.
            return (UI_Button_iconOnly)UIPackage.CreateObject("InGame", "Button_iconOnly");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // The icon loader must be child 0, since it is the only child looked up here.
            m_icon = (GLoader)GetChildAt(0);
        }
    }
}
