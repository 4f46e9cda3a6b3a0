/*
 * Wraps the InGame NormalSlider, a progress bar whose two images and text field ConstructFromXML
 * binds by child index after the base class builds them.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_NormalSlider : GProgressBar
    {
        public GImage m_n0;
        public GImage m_bar;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g77y1do3";

        public UI_NormalSlider()
        {
        }

        public static UI_NormalSlider CreateInstance()
        {
            return (UI_NormalSlider)UIPackage.CreateObject("InGame", "NormalSlider");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n0 = (GImage)GetChildAt(0);
            m_bar = (GImage)GetChildAt(1);
            // The text field is expected third; moving it in the layout breaks this cast.
            m_title = (GTextField)GetChildAt(2);
        }
    }
}
