/*
 * Binds the InGame package's BuildingProduceBnt button, holding one controller, an image and an
 * icon loader. ConstructFromXML fills these by position after the base GButton has built them.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_BuildingProduceBnt : GButton
    {
        public Controller m_button;
        public GImage m_n9;
        public GLoader m_icon;

        public const string URL = "ui://0xrxw6g7kj44ha";

        public UI_BuildingProduceBnt()
        {
        }

        public static UI_BuildingProduceBnt CreateInstance()
        {
            // This throws InvalidCastException if the built object is not a UI_BuildingProduceBnt.
            return (UI_BuildingProduceBnt)UIPackage.CreateObject("InGame", "BuildingProduceBnt");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The controller index and the child indexes count separately, so controller 0 and
            // child 0 are unrelated objects.
            m_button = GetControllerAt(0);
            m_n9 = (GImage)GetChildAt(0);
            m_icon = (GLoader)GetChildAt(1);
        }
    }
}
