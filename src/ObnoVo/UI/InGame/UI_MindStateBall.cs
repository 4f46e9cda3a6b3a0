/*
 * Binds a progress-bar component from the InGame package to typed fields: CreateInstance builds it
 * from the package, and ConstructFromXML then picks its children by position.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_MindStateBall : GProgressBar
    {
        public GImage m_n0;
        public GImage m_bar_v;

        public const string URL = "ui://0xrxw6g7chdtv9";

        public UI_MindStateBall()
        {
        }

        public static UI_MindStateBall CreateInstance()
        {
            return (UI_MindStateBall)UIPackage.CreateObject("InGame", "MindStateBall");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The base call builds the child list, so the lookups below only work after it has
            // run.
            base.ConstructFromXML(xml);

            m_n0 = (GImage)GetChildAt(0);
            m_bar_v = (GImage)GetChildAt(1);
        }
    }
}
