/*
 * Binds the InGame package's BuildingProduceLoop button. After the base GButton builds the
 * component, ConstructFromXML stores one controller, an image, an icon loader and a count text
 * field by position.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_BuildingProduceLoop : GButton
    {
        public Controller m_button;
        public GImage m_n9;
        public GLoader m_icon;
        public GTextField m_counttxt;

        public const string URL = "ui://0xrxw6g77xkaav";

        public UI_BuildingProduceLoop()
        {
        }

        public static UI_BuildingProduceLoop CreateInstance()
        {
            // This throws InvalidCastException if the object built for BuildingProduceLoop is of
            // another type.
            return (UI_BuildingProduceLoop)UIPackage.CreateObject("InGame", "BuildingProduceLoop");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_button = GetControllerAt(0);
            m_n9 = (GImage)GetChildAt(0);
            m_icon = (GLoader)GetChildAt(1);
            // The cast requires child 2 to be a text field; moving it in the editor without
            // regenerating this class makes construction throw.
            m_counttxt = (GTextField)GetChildAt(2);
        }
    }
}
