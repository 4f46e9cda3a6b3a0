/*
 * FairyGUI button class for the InGame package's MainMenuBnt component. CreateInstance builds it
 * from the package. ConstructFromXML binds the first controller, an image at child 0 and a title
 * text field at child 1.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_MainMenuBnt : GButton
    {
        public Controller m_button;
        public GImage m_n0;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g75tu2f5";

        public UI_MainMenuBnt()
        {
        }

        public static UI_MainMenuBnt CreateInstance()
        {
            return (UI_MainMenuBnt)UIPackage.CreateObject("InGame", "MainMenuBnt");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Bound by index, so the layout must keep the controller first, the image at child 0
            // and the text at child 1.
            m_button = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
