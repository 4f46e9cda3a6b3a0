/*
 * Binds the InGame package's generic Button component. ConstructFromXML runs the base GButton
 * setup first, then copies one controller and five children (three images, an icon loader and a
 * title field) into fields by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Button : GButton
    {
        public Controller m_button;
        public GImage m_n1;
        public GImage m_n5;
        public GImage m_n3;
        public GLoader m_icon;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7hdhl18";

        public UI_Button()
        {
        }

        public static UI_Button CreateInstance()
        {
            // This throws InvalidCastException if the object FairyGUI builds for Button is not a
            // UI_Button.
            return (UI_Button)UIPackage.CreateObject("InGame", "Button");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The base call comes first, because it creates the children that the index lookups
            // below depend on.
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            // Children 0 to 4 must keep this order and these types, or the casts throw.
            m_n1 = (GImage)GetChildAt(0);
            m_n5 = (GImage)GetChildAt(1);
            m_n3 = (GImage)GetChildAt(2);
            m_icon = (GLoader)GetChildAt(3);
            m_title = (GTextField)GetChildAt(4);
        }
    }
}
