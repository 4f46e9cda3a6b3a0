/*
 * Binds the "WindowSkillTree" component of the "InGame" package. CreateInstance creates it, and
 * ConstructFromXML stores one controller and ten children by index once GComponent has built them.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSkillTree : GComponent
    {
        public Controller m_Mode;
        public UI_WindowFrame m_frame;
        public GList m_tree;
        public GImage m_n147;
        public GList m_workskill;
        /// <summary>
        /// Three UI_GongNameLableBak children are kept: m_title at 4, m_title_2 at 7 and m_n155 at
        /// 9. Here m_title is a child field, not a label title property.
        /// </summary>
        public UI_GongNameLableBak m_title;
        public GImage m_n151;
        public GList m_equptskill;
        public UI_GongNameLableBak m_title_2;
        public GImage m_n156;
        public UI_GongNameLableBak m_n155;
        public const string URL = "ui://0xrxw6g7cfyni2";

        public UI_WindowSkillTree()
        {
        }

        public static UI_WindowSkillTree CreateInstance()
        {
            return (UI_WindowSkillTree)UIPackage.CreateObject("InGame", "WindowSkillTree");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);
            // Controller 0 and child 0 come from separate sequences, so m_Mode and m_frame share
            // index 0.
            m_Mode = GetControllerAt(0);
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_tree = (GList)GetChildAt(1);
            m_n147 = (GImage)GetChildAt(2);
            m_workskill = (GList)GetChildAt(3);
            m_title = (UI_GongNameLableBak)GetChildAt(4);
            m_n151 = (GImage)GetChildAt(5);
            m_equptskill = (GList)GetChildAt(6);
            m_title_2 = (UI_GongNameLableBak)GetChildAt(7);
            m_n156 = (GImage)GetChildAt(8);
            m_n155 = (UI_GongNameLableBak)GetChildAt(9);
        }
    }
}
