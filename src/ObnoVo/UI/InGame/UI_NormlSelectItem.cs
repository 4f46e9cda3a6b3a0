/*
 * Wraps the InGame NormlSelectItem button, binding its controller, an image, an icon loader, a
 * title text field and a UI_FiveForceFlag child to fields; CreateInstance creates it from the
 * package and ConstructFromXML fills the fields.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_NormlSelectItem : GButton
    {
        public Controller m_button;
        public GImage m_n0;
        public GLoader m_icon;
        public GTextField m_title;
        public UI_FiveForceFlag m_element;

        public const string URL = "ui://0xrxw6g74051se";

        public UI_NormlSelectItem()
        {
        }

        public static UI_NormlSelectItem CreateInstance()
        {
            return (UI_NormlSelectItem)UIPackage.CreateObject("InGame", "NormlSelectItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
            m_icon = (GLoader)GetChildAt(1);
            m_title = (GTextField)GetChildAt(2);
            // The fourth child has to be built as UI_FiveForceFlag for this cast to succeed.
            m_element = (UI_FiveForceFlag)GetChildAt(3);
        }
    }
}
