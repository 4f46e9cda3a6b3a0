/*
 * Binds the InGame package's ComboBox_popup component, a plain GComponent holding an image and a
 * GList. ConstructFromXML fills both fields by index after the base setup.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ComboBox_popup : GComponent
    {
        public GImage m_n0;
        public GList m_list;

        public const string URL = "ui://0xrxw6g7hdhl7";

        public UI_ComboBox_popup()
        {
        }

        public static UI_ComboBox_popup CreateInstance()
        {
            // This throws InvalidCastException unless the built object is a UI_ComboBox_popup.
            return (UI_ComboBox_popup)UIPackage.CreateObject("InGame", "ComboBox_popup");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n0 = (GImage)GetChildAt(0);
            // Slot 1 must be a GList, or this cast throws during construction.
            m_list = (GList)GetChildAt(1);
        }
    }
}
