/*
 * Wraps the InGame NpcGenerate component. After the base class has built the children,
 * ConstructFromXML binds a list, a UI_NpcPropertyPanel, a UI_EnterBnt, a UI_Button and two text
 * fields to fields by position.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_NpcGenerate : GComponent
    {
        public GList m_n67;
        public UI_NpcPropertyPanel m_PropertyPanel;
        public UI_EnterBnt m_entergame;
        public UI_Button m_back;
        public GTextField m_loading;
        public GTextField m_NeedEPoint;

        public const string URL = "ui://0xrxw6g73foj5m";

        public UI_NpcGenerate()
        {
        }

        public static UI_NpcGenerate CreateInstance()
        {
            return (UI_NpcGenerate)UIPackage.CreateObject("InGame", "NpcGenerate");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Six children are read by the fixed indices 0 to 5, so the package layout must keep
            // both this order and these types.
            m_n67 = (GList)GetChildAt(0);
            m_PropertyPanel = (UI_NpcPropertyPanel)GetChildAt(1);
            m_entergame = (UI_EnterBnt)GetChildAt(2);
            m_back = (UI_Button)GetChildAt(3);
            m_loading = (GTextField)GetChildAt(4);
            m_NeedEPoint = (GTextField)GetChildAt(5);
        }
    }
}
