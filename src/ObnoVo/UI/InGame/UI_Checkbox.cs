/*
 * Binds the InGame package's Checkbox component, built on GButton. ConstructFromXML stores one
 * controller and four children by index after the base setup. Slot 1 holds a GLoader rather than
 * an image.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Checkbox : GButton
    {
        public Controller m_button;
        public GImage m_n1;
        public GLoader m_n6;
        public GImage m_n3;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7hdhl1a";

        public UI_Checkbox()
        {
        }

        public static UI_Checkbox CreateInstance()
        {
            // This throws InvalidCastException unless the built Checkbox object is a UI_Checkbox.
            return (UI_Checkbox)UIPackage.CreateObject("InGame", "Checkbox");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n1 = (GImage)GetChildAt(0);
            // Slot 1 must be a loader; changing it to an image in the editor makes this cast
            // throw.
            m_n6 = (GLoader)GetChildAt(1);
            m_n3 = (GImage)GetChildAt(2);
            m_title = (GTextField)GetChildAt(3);
        }
    }
}
