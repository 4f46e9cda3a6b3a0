/*
 * Binds the InGame package's FabaoSlider, which derives from GProgressBar despite its name.
 * ConstructFromXML runs the base setup, then stores three children (two images and a title field)
 * by index. It has no controllers.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_FabaoSlider : GProgressBar
    {
        public GImage m_n99;
        public GImage m_bar_v;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7xdfl9x";

        public UI_FabaoSlider()
        {
        }

        public static UI_FabaoSlider CreateInstance()
        {
            // This throws InvalidCastException if the object built for FabaoSlider is not a
            // UI_FabaoSlider.
            return (UI_FabaoSlider)UIPackage.CreateObject("InGame", "FabaoSlider");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n99 = (GImage)GetChildAt(0);
            // m_bar_v is simply child 1; it is bound here by position, not by its name.
            m_bar_v = (GImage)GetChildAt(1);
            m_title = (GTextField)GetChildAt(2);
        }
    }
}
