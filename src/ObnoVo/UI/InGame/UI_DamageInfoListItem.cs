/*
 * Binds the InGame package's DamageInfoListItem, built on GButton. ConstructFromXML runs the base
 * setup, then stores three controllers and three children by index, with child 2 a
 * UI_FiveForceFlag. Here m_button is controller 2, not 0 as in the sibling buttons.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_DamageInfoListItem : GButton
    {
        public Controller m_Mode;
        public Controller m_Five;
        public Controller m_button;
        public GImage m_n20;
        public GTextField m_title;
        public UI_FiveForceFlag m_n19;

        public const string URL = "ui://0xrxw6g7lfk7ad";

        public UI_DamageInfoListItem()
        {
        }

        public static UI_DamageInfoListItem CreateInstance()
        {
            // This throws InvalidCastException if the built object is not a UI_DamageInfoListItem.
            return (UI_DamageInfoListItem)UIPackage.CreateObject("InGame", "DamageInfoListItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Mode = GetControllerAt(0);
            m_Five = GetControllerAt(1);
            // The button controller is third in this component's controller list, so it reads
            // index 2; copying the index 0 pattern from other buttons would bind m_Mode instead.
            m_button = GetControllerAt(2);
            m_n20 = (GImage)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
            // This succeeds only if FairyGUI built child 2 as a UI_FiveForceFlag.
            m_n19 = (UI_FiveForceFlag)GetChildAt(2);
        }
    }
}
