/*
 * FairyGUI button class for the InGame package's LoadLable component. CreateInstance builds it
 * from the package. ConstructFromXML binds the first controller, an image, a title text field and
 * a nested UI_Button_iconOnly, all by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_LoadLable : GButton
    {
        public Controller m_button;
        public GImage m_n0;
        public GTextField m_title;
        public UI_Button_iconOnly m_n113;

        public const string URL = "ui://0xrxw6g7cqmusf";

        public UI_LoadLable()
        {
        }

        public static UI_LoadLable CreateInstance()
        {
            return (UI_LoadLable)UIPackage.CreateObject("InGame", "LoadLable");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
            // Child 2 must be created as a UI_Button_iconOnly, or this cast fails.
            m_n113 = (UI_Button_iconOnly)GetChildAt(2);
        }
    }
}
