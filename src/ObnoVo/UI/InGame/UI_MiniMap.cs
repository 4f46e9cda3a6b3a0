/*
 * Wraps the InGame MiniMap component, exposing two loaders and a graph child as fields that
 * ConstructFromXML fills after the base class has built the children.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_MiniMap : GComponent
    {
        public GLoader m_n102;
        public GLoader m_up;
        public GGraph m_camera;

        public const string URL = "ui://0xrxw6g7e6cn48";

        public UI_MiniMap()
        {
        }

        public static UI_MiniMap CreateInstance()
        {
            return (UI_MiniMap)UIPackage.CreateObject("InGame", "MiniMap");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children are taken by index, so reordering them in the package layout makes these
            // casts throw or bind the wrong object.
            m_n102 = (GLoader)GetChildAt(0);
            m_up = (GLoader)GetChildAt(1);
            m_camera = (GGraph)GetChildAt(2);
        }
    }
}
