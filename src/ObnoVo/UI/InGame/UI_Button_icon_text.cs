/*
 * Binds the InGame package's Button_icon_text button. ConstructFromXML runs the base GButton setup
 * first, then copies one controller and six children into fields by index: four images, a title
 * field and an icon loader.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button_icon_text : GButton
    {
        public Controller m_button;
        public GImage m_n1;
        public GImage m_n5;
        public GImage m_n2;
        public GImage m_n3;
        public GTextField m_title;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7hdhl1k";

        public UI_Button_icon_text()
        {
        }

        public static UI_Button_icon_text CreateInstance()
        {
            // This throws InvalidCastException if the object built for Button_icon_text is of
            // another type.
            return (UI_Button_icon_text)UIPackage.CreateObject("InGame", "Button_icon_text");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // Images take slots 0 to 3 in the order n1, n5, n2, n3, then come the title at slot 4
            // and the loader at slot 5, the reverse of Button_icon_text's name.
            m_n1 = (GImage)GetChildAt(0);
            m_n5 = (GImage)GetChildAt(1);
            m_n2 = (GImage)GetChildAt(2);
            m_n3 = (GImage)GetChildAt(3);
            m_title = (GTextField)GetChildAt(4);
            m_icon = (GLoader)GetChildAt(5);
        }
    }
}
