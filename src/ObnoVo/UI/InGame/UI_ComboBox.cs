/*
 * Binds the InGame package's ComboBox component, built on GComboBox. ConstructFromXML runs the
 * base setup first, then stores one controller and three children (two images and a title field)
 * by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ComboBox : GComboBox
    {
        public Controller m_button;
        public GImage m_n1;
        public GImage m_n6;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7hdhl1i";

        public UI_ComboBox()
        {
        }

        public static UI_ComboBox CreateInstance()
        {
            // This throws InvalidCastException if the object built for ComboBox is of another
            // type.
            return (UI_ComboBox)UIPackage.CreateObject("InGame", "ComboBox");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The base GComboBox setup runs here and creates the children, so the lookups below
            // must follow it.
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n1 = (GImage)GetChildAt(0);
            m_n6 = (GImage)GetChildAt(1);
            // The title field must stay at slot 2, after both images.
            m_title = (GTextField)GetChildAt(2);
        }
    }
}
