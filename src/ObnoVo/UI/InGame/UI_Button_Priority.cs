/*
 * Binds the InGame package's Button_Priority button, holding one controller and an icon loader.
 * ConstructFromXML fills both by index after the base GButton builds them.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_Priority : GButton
    {
        public Controller m_button;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7b6zr9m";

        public UI_Button_Priority()
        {
        }

        public static UI_Button_Priority CreateInstance()
        {
            // This throws InvalidCastException unless the built object is a UI_Button_Priority.
            return (UI_Button_Priority)UIPackage.CreateObject("InGame", "Button_Priority");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // The loader must be child 0, because this component has no background image before
            // it.
            m_icon = (GLoader)GetChildAt(0);
        }
    }
}
