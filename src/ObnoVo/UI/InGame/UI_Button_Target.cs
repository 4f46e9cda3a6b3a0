/*
 * Binds the InGame package's Button_Target button. ConstructFromXML lets the base GButton build
 * the component, then stores two controllers and four children by index: two images, an icon
 * loader and a GGraph.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_Target : GButton
    {
        public Controller m_button;
        public Controller m_Mode;
        public GImage m_n7;
        public GImage m_n8;
        public GLoader m_icon;
        public GGraph m_n9;

        public const string URL = "ui://0xrxw6g7bu23kc";

        public UI_Button_Target()
        {
        }

        public static UI_Button_Target CreateInstance()
        {
            // This throws InvalidCastException if the object built for Button_Target is of another
            // type.
            return (UI_Button_Target)UIPackage.CreateObject("InGame", "Button_Target");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // Controller 1 is read by index alone, so reordering controllers in the editor changes
            // which one lands here without an error.
            m_Mode = GetControllerAt(1);
            m_n7 = (GImage)GetChildAt(0);
            m_n8 = (GImage)GetChildAt(1);
            m_icon = (GLoader)GetChildAt(2);
            // Slot 3 must be a GGraph, or this cast throws.
            m_n9 = (GGraph)GetChildAt(3);
        }
    }
}
