/*
 * Binds the InGame package's Button_icon button. ConstructFromXML runs the base GButton setup
 * first, then copies two controllers and five children (four images, then an icon loader) into
 * fields by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_icon : GButton
    {
        public Controller m_button;
        public Controller m_ShowBg;
        public GImage m_n1;
        public GImage m_n5;
        public GImage m_n2;
        public GImage m_n3;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7hdhl1f";

        public UI_Button_icon()
        {
        }

        public static UI_Button_icon CreateInstance()
        {
            // This throws InvalidCastException if the built object is not a UI_Button_icon.
            return (UI_Button_icon)UIPackage.CreateObject("InGame", "Button_icon");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // m_ShowBg is controller 1; controllers use their own index list, separate from the
            // children.
            m_ShowBg = GetControllerAt(1);
            // The images fill slots 0 to 3 in the order n1, n5, n2, n3, so match each field to its
            // slot by index, not by its number.
            m_n1 = (GImage)GetChildAt(0);
            m_n5 = (GImage)GetChildAt(1);
            m_n2 = (GImage)GetChildAt(2);
            m_n3 = (GImage)GetChildAt(3);
            m_icon = (GLoader)GetChildAt(4);
        }
    }
}
