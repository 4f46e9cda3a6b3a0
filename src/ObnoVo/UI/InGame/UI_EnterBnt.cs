/*
 * Binds the InGame package's EnterBnt button, holding one controller, an image and a title field.
 * ConstructFromXML fills them by index after the base GButton setup.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_EnterBnt : GButton
    {
        public Controller m_button;
        public GImage m_n1;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7rvujjd";

        public UI_EnterBnt()
        {
        }

        public static UI_EnterBnt CreateInstance()
        {
            // This throws InvalidCastException unless the built EnterBnt object is a UI_EnterBnt.
            return (UI_EnterBnt)UIPackage.CreateObject("InGame", "EnterBnt");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n1 = (GImage)GetChildAt(0);
            // Slot 1 must be a text field; an icon loader in that slot would make construction
            // throw.
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
