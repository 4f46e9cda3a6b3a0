/*
 * Gives typed access to a large FairyGUI panel from the InGame package. CreateInstance asks the
 * package to build it, and ConstructFromXML, run during that build, binds two controllers,
 * sixty-three children and one transition by position. The class holds no logic of its own, so
 * what the panel shows depends on whatever sets controller pages, texts and lists through these
 * fields. Because binding is purely positional, the field list, the casts and the package layout
 * have to change together.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcPracticePanel : GComponent
    {
        public Controller m_Mode;
        public Controller m_Neck;
        public UI_WindowFrame m_frame;
        public UI_Body_P m_zhuji;
        public GTextField m_n156;
        public GTextField m_n125;
        public GTextField m_n104;
        public UI_WndBnt m_n149;
        public GTextField m_n168;
        public UI_Checkbox m_n262;
        public GGroup m_n105;
        public GImage m_n186;
        public UI_MindStateBall m_n127;
        public GTextField m_n119;
        public UI_Body_P m_n106;
        public UI_GongNameLable m_gongname;
        public GTextField m_n126;
        public GImage m_n181;
        public UI_GongNameLable m_stagename;
        public UI_GongNameLable m_nextstage;
        public GImage m_n184;
        public GGraph m_n226;
        public GImage m_n224;
        public GTextField m_n155;
        public GGroup m_Gold;
        public UI_GongNameLableBak m_masterrank;
        public UI_GongNameLableBak m_master;
        public GList m_FightPs;
        public GImage m_n218;
        public UI_PracticeSpeedItem m_n208;
        public UI_PracticeSpeedItem m_n209;
        public UI_PracticeSpeedItem m_n210;
        public UI_PracticeSpeedItem m_n211;
        public UI_PracticeSpeedItem m_n212;
        public UI_PracticeSpeedItem m_n213;
        public UI_PracticeSpeedItem m_n215;
        public GImage m_n227;
        public GTextField m_n228;
        public UI_PracticeSpeedItem m_n259;
        public GImage m_n219;
        public GList m_mijis;
        public GImage m_n236;
        public GTextField m_n237;
        public UI_FiveForceFlag m_gongelement;
        public GImage m_n233;
        public GTextField m_n234;
        public UI_GongNameLableBak m_tianqian;
        public GImage m_n240;
        public UI_GongNameLableBak m_prank;
        public GImage m_n253;
        public GList m_shufa;
        public GImage m_n255;
        public GTextField m_n256;
        public UI_Checkbox m_n261;
        public GGroup m_n124;
        public UI_Body_P m_broken;
        public GTextField m_n163;
        public GTextField m_n164;
        public GTextField m_n176;
        public GGroup m_n166;
        public GTextField m_n170;
        public UI_Button_iconOnly m_n249;
        public GTextField m_n250;
        public GImage m_n251;
        public GGroup m_canwu;
        /// <summary>
        /// Bound from transition slot 0, which is a separate index list from both the controllers
        /// and the children.
        /// </summary>
        public Transition m_t1;
        public const string URL = "ui://0xrxw6g7shy138";

        public static UI_NpcPracticePanel CreateInstance()
        {
            // Returns a new instance on each call. The InGame package has to be loaded first, and
            // the cast needs the NpcPracticePanel item registered to this class.
            return (UI_NpcPracticePanel)UIPackage.CreateObject("InGame", "NpcPracticePanel");
        }

        public override void ConstructFromXML(XML xml)
        {
            // Must run first, because the base call creates the child objects and controllers that
            // the GetChildAt and GetControllerAt calls below read.
            base.ConstructFromXML(xml);

            // m_Mode and m_Neck take controller slots 0 and 1 by position, not by name, so
            // swapping the controllers in the package swaps these fields.
            m_Mode = GetControllerAt(0);
            m_Neck = GetControllerAt(1);
            // Child slots run from 0 to 62 without gaps, one field each. Inserting a child in the
            // package shifts every later index, and all the following lines would need
            // renumbering.
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_zhuji = (UI_Body_P)GetChildAt(1);
            m_n156 = (GTextField)GetChildAt(2);
            m_n125 = (GTextField)GetChildAt(3);
            m_n104 = (GTextField)GetChildAt(4);
            m_n149 = (UI_WndBnt)GetChildAt(5);
            m_n168 = (GTextField)GetChildAt(6);
            m_n262 = (UI_Checkbox)GetChildAt(7);
            m_n105 = (GGroup)GetChildAt(8);
            m_n186 = (GImage)GetChildAt(9);
            m_n127 = (UI_MindStateBall)GetChildAt(10);
            m_n119 = (GTextField)GetChildAt(11);
            m_n106 = (UI_Body_P)GetChildAt(12);
            m_gongname = (UI_GongNameLable)GetChildAt(13);
            m_n126 = (GTextField)GetChildAt(14);
            m_n181 = (GImage)GetChildAt(15);
            m_stagename = (UI_GongNameLable)GetChildAt(16);
            m_nextstage = (UI_GongNameLable)GetChildAt(17);
            m_n184 = (GImage)GetChildAt(18);
            m_n226 = (GGraph)GetChildAt(19);
            m_n224 = (GImage)GetChildAt(20);
            m_n155 = (GTextField)GetChildAt(21);
            m_Gold = (GGroup)GetChildAt(22);
            // m_masterrank and m_master are both UI_GongNameLableBak, so swapping their slots
            // would not throw; only what each field shows would change.
            m_masterrank = (UI_GongNameLableBak)GetChildAt(23);
            m_master = (UI_GongNameLableBak)GetChildAt(24);
            m_FightPs = (GList)GetChildAt(25);
            m_n218 = (GImage)GetChildAt(26);
            // Slots 27 to 33 hold seven UI_PracticeSpeedItem children in a row, with an eighth at
            // slot 36. Because they share a type, a reorder in this range makes no cast fail and
            // quietly changes which speed item each field holds.
            m_n208 = (UI_PracticeSpeedItem)GetChildAt(27);
            m_n209 = (UI_PracticeSpeedItem)GetChildAt(28);
            m_n210 = (UI_PracticeSpeedItem)GetChildAt(29);
            m_n211 = (UI_PracticeSpeedItem)GetChildAt(30);
            m_n212 = (UI_PracticeSpeedItem)GetChildAt(31);
            m_n213 = (UI_PracticeSpeedItem)GetChildAt(32);
            m_n215 = (UI_PracticeSpeedItem)GetChildAt(33);
            m_n227 = (GImage)GetChildAt(34);
            m_n228 = (GTextField)GetChildAt(35);
            m_n259 = (UI_PracticeSpeedItem)GetChildAt(36);
            m_n219 = (GImage)GetChildAt(37);
            m_mijis = (GList)GetChildAt(38);
            m_n236 = (GImage)GetChildAt(39);
            m_n237 = (GTextField)GetChildAt(40);
            m_gongelement = (UI_FiveForceFlag)GetChildAt(41);
            m_n233 = (GImage)GetChildAt(42);
            m_n234 = (GTextField)GetChildAt(43);
            m_tianqian = (UI_GongNameLableBak)GetChildAt(44);
            m_n240 = (GImage)GetChildAt(45);
            m_prank = (UI_GongNameLableBak)GetChildAt(46);
            m_n253 = (GImage)GetChildAt(47);
            m_shufa = (GList)GetChildAt(48);
            m_n255 = (GImage)GetChildAt(49);
            m_n256 = (GTextField)GetChildAt(50);
            m_n261 = (UI_Checkbox)GetChildAt(51);
            m_n124 = (GGroup)GetChildAt(52);
            m_broken = (UI_Body_P)GetChildAt(53);
            m_n163 = (GTextField)GetChildAt(54);
            m_n164 = (GTextField)GetChildAt(55);
            m_n176 = (GTextField)GetChildAt(56);
            m_n166 = (GGroup)GetChildAt(57);
            m_n170 = (GTextField)GetChildAt(58);
            m_n249 = (UI_Button_iconOnly)GetChildAt(59);
            m_n250 = (GTextField)GetChildAt(60);
            m_n251 = (GImage)GetChildAt(61);
            m_canwu = (GGroup)GetChildAt(62);
            // The transition is read after the children, but its index list is independent. Once
            // the base call has run, the order of these binding lines does not affect the result.
            m_t1 = GetTransitionAt(0);
        }
    }
}
