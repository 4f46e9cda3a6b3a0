/*
 * Binds the InGame package's Button_NpcData button. ConstructFromXML runs the base GButton setup,
 * then stores one controller, three images and an icon loader by position, with m_plus at child
 * slot 3.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_NpcData : GButton
    {
        public Controller m_button;
        public GImage m_n7;
        public GImage m_n8;
        public GLoader m_icon;
        public GImage m_plus;

        public const string URL = "ui://0xrxw6g7b6zr9r";

        public UI_Button_NpcData()
        {
        }

        public static UI_Button_NpcData CreateInstance()
        {
            // This throws InvalidCastException if the built object is not a UI_Button_NpcData.
            return (UI_Button_NpcData)UIPackage.CreateObject("InGame", "Button_NpcData");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Controller and child indexes count separately.
            m_button = GetControllerAt(0);
            m_n7 = (GImage)GetChildAt(0);
            m_n8 = (GImage)GetChildAt(1);
            m_icon = (GLoader)GetChildAt(2);
            // Slot 3 must be an image, so adding a child before it in the editor breaks this cast.
            m_plus = (GImage)GetChildAt(3);
        }
    }
}
