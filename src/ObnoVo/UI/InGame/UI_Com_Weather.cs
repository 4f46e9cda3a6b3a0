/*
 * Binds the InGame package's Com_Weather label, which holds an image and an icon loader and has no
 * controllers. ConstructFromXML fills both fields by index after the base GLabel setup.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Com_Weather : GLabel
    {
        public GImage m_n51;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7ggkk88";

        public UI_Com_Weather()
        {
        }

        public static UI_Com_Weather CreateInstance()
        {
            // This throws InvalidCastException unless the built object is a UI_Com_Weather.
            return (UI_Com_Weather)UIPackage.CreateObject("InGame", "Com_Weather");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n51 = (GImage)GetChildAt(0);
            // The loader must stay at slot 1, after the image.
            m_icon = (GLoader)GetChildAt(1);
        }
    }
}
