/*
 * Binds the InGame package's ElementProgressBar, built on GProgressBar. ConstructFromXML runs the
 * base setup first, then stores two controllers and three children (two images and a title field)
 * by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ElementProgressBar : GProgressBar
    {
        public Controller m_Mode;
        public Controller m_ShowTitle;
        public GImage m_n1;
        public GImage m_bar;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g79fbecg";

        public UI_ElementProgressBar()
        {
        }

        public static UI_ElementProgressBar CreateInstance()
        {
            // This throws InvalidCastException if the object built for ElementProgressBar is of
            // another type.
            return (UI_ElementProgressBar)UIPackage.CreateObject("InGame", "ElementProgressBar");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Mode = GetControllerAt(0);
            // m_ShowTitle is controller 1; controllers are matched by position only, so a reorder
            // swaps it with m_Mode silently.
            m_ShowTitle = GetControllerAt(1);
            m_n1 = (GImage)GetChildAt(0);
            m_bar = (GImage)GetChildAt(1);
            // The title field must be at slot 2, or this cast throws.
            m_title = (GTextField)GetChildAt(2);
        }
    }
}
