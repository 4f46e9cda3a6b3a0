/*
 * Wraps the InGame NpcHealthPanel component, binding two lists, a UI_ProgressBar_Hp and two text
 * fields to fields once the base class has built the children from XML.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_NpcHealthPanel : GComponent
    {
        public GList m_n120;
        public GList m_n121;
        public UI_ProgressBar_Hp m_n122;
        public GTextField m_n126;
        public GTextField m_n127;

        public const string URL = "ui://0xrxw6g79emjib";

        public UI_NpcHealthPanel()
        {
        }

        public static UI_NpcHealthPanel CreateInstance()
        {
            return (UI_NpcHealthPanel)UIPackage.CreateObject("InGame", "NpcHealthPanel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Indices 0 to 4 follow the child order in the package, and each cast throws if the
            // child at that index has another type.
            m_n120 = (GList)GetChildAt(0);
            m_n121 = (GList)GetChildAt(1);
            m_n122 = (UI_ProgressBar_Hp)GetChildAt(2);
            m_n126 = (GTextField)GetChildAt(3);
            m_n127 = (GTextField)GetChildAt(4);
        }
    }
}
