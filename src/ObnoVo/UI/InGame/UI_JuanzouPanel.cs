/*
 * FairyGUI component class for the InGame package's JuanzouPanel. CreateInstance builds it from
 * the package, and ConstructFromXML binds a text field at child 0 and a list at child 1.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_JuanzouPanel : GComponent
    {
        public GTextField m_n147;
        public GList m_n149;

        public const string URL = "ui://0xrxw6g71mc1sz";

        public UI_JuanzouPanel()
        {
        }

        public static UI_JuanzouPanel CreateInstance()
        {
            return (UI_JuanzouPanel)UIPackage.CreateObject("InGame", "JuanzouPanel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Both fields come from positional lookups, so moving children in the layout changes
            // what is bound here.
            m_n147 = (GTextField)GetChildAt(0);
            m_n149 = (GList)GetChildAt(1);
        }
    }
}
