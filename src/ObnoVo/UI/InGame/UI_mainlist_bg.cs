/*
 * Wraps the InGame mainlist_bg component, which holds a single image that ConstructFromXML binds
 * after the base build.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_mainlist_bg : GComponent
    {
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g7p5no0w";

        public UI_mainlist_bg()
        {
        }

        public static UI_mainlist_bg CreateInstance()
        {
            return (UI_mainlist_bg)UIPackage.CreateObject("InGame", "mainlist_bg");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The cast throws if the first child is not an image.
            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
