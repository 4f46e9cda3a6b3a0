/*
 * FairyGUI progress bar class for the InGame package's JinengProgressBar component. CreateInstance
 * builds it from the package. ConstructFromXML binds two images and two text fields at child
 * indices 0 to 3.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_JinengProgressBar : GProgressBar
    {
        public GImage m_n0;
        public GImage m_bar;
        public GTextField m_text;
        public GTextField m_level;

        public const string URL = "ui://0xrxw6g729g2k3";

        public UI_JinengProgressBar()
        {
        }

        public static UI_JinengProgressBar CreateInstance()
        {
            return (UI_JinengProgressBar)UIPackage.CreateObject("InGame", "JinengProgressBar");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children are bound by position, so the layout must keep image, image, text, text in
            // this order or the casts fail.
            m_n0 = (GImage)GetChildAt(0);
            m_bar = (GImage)GetChildAt(1);
            m_text = (GTextField)GetChildAt(2);
            m_level = (GTextField)GetChildAt(3);
        }
    }
}
