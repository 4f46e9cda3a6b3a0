/*
 * Wraps the InGame map component and binds its first child, an image, to a field when the
 * component is built from XML.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_map : GComponent
    {
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g7cbs436";

        public UI_map()
        {
        }

        public static UI_map CreateInstance()
        {
            return (UI_map)UIPackage.CreateObject("InGame", "map");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The children exist only after this base call.
            base.ConstructFromXML(xml);

            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
