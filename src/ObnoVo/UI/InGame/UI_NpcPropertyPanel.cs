/*
 * Exposes the children of a FairyGUI panel from the InGame package as typed public fields.
 * CreateInstance builds it from the package, and during that build ConstructFromXML lets the base
 * class create the display list. It then binds two controllers, forty-five children and two
 * transitions by index. The class adds no behaviour; other code drives the panel through these
 * fields, for example by changing controller pages or playing the transitions.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcPropertyPanel : GComponent
    {
        public Controller m_Mode;
        public Controller m_VIP;
        public GImage m_n141;
        /// <summary>
        /// m_mod is a GLoader, so its content is set at run time by assigning its url rather than
        /// being fixed in the package.
        /// </summary>
        public GLoader m_mod;
        public GImage m_n121;
        public GImage m_n134;
        /// <summary>
        /// m_Gl0, m_Gl1 and m_Gl2 sit at slots 4, 7 and 10, each after two images, so the display
        /// list repeats a three-child pattern three times from slot 2 on.
        /// </summary>
        public UI_SkillGroupPic m_Gl0;
        public GImage m_n123;
        public GImage m_n135;
        public UI_SkillGroupPic m_Gl1;
        public GImage m_n126;
        public GImage m_n136;
        public UI_SkillGroupPic m_Gl2;
        public GImage m_n129;
        public GList m_n11;
        public UI_ElementProgressBar m_globle;
        public GTextField m_n101;
        public GImage m_n131;
        public GTextField m_n132;
        public GGroup m_n25;
        public GImage m_n117;
        public GList m_n37;
        public GTextField m_n68;
        public UI_FiveBaseShow m_n80;
        public GGroup m_n81;
        public GTextField m_n13;
        public GTextField m_n14;
        public GTextField m_n15;
        public UI_BackStoryItem m_n18;
        public UI_BackStoryItem m_n39;
        public UI_BackStoryItem m_n41;
        public GGroup m_n23;
        public GTextField m_n32;
        public UI_Button_iconOnly m_n76;
        public GGroup m_NameGroup;
        public GImage m_n118;
        public GTextField m_n119;
        public UI_Button_iconOnly m_n152;
        public GGroup m_n34;
        public GImage m_n43;
        public GTextField m_n44;
        public GList m_n45;
        public GGroup m_CantDo;
        public UI_WndBnt m_n48;
        public UI_WndBnt m_n78;
        public GGroup m_n146;
        public UI_JuanzouPanel m_n143;
        public Transition m_ExpAni;
        public Transition m_Door;
        public const string URL = "ui://0xrxw6g7jq2v2a";

        public static UI_NpcPropertyPanel CreateInstance()
        {
            // Each call builds a fresh panel. The cast requires the NpcPropertyPanel item in the
            // loaded InGame package to be registered to this class.
            return (UI_NpcPropertyPanel)UIPackage.CreateObject("InGame", "NpcPropertyPanel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Mode = GetControllerAt(0);
            // GetControllerAt does no check on a controller's pages, so any controller at slot 1
            // binds to m_VIP without error.
            m_VIP = GetControllerAt(1);
            m_n141 = (GImage)GetChildAt(0);
            m_mod = (GLoader)GetChildAt(1);
            m_n121 = (GImage)GetChildAt(2);
            m_n134 = (GImage)GetChildAt(3);
            m_Gl0 = (UI_SkillGroupPic)GetChildAt(4);
            m_n123 = (GImage)GetChildAt(5);
            m_n135 = (GImage)GetChildAt(6);
            m_Gl1 = (UI_SkillGroupPic)GetChildAt(7);
            m_n126 = (GImage)GetChildAt(8);
            m_n136 = (GImage)GetChildAt(9);
            m_Gl2 = (UI_SkillGroupPic)GetChildAt(10);
            m_n129 = (GImage)GetChildAt(11);
            m_n11 = (GList)GetChildAt(12);
            m_globle = (UI_ElementProgressBar)GetChildAt(13);
            m_n101 = (GTextField)GetChildAt(14);
            m_n131 = (GImage)GetChildAt(15);
            m_n132 = (GTextField)GetChildAt(16);
            m_n25 = (GGroup)GetChildAt(17);
            m_n117 = (GImage)GetChildAt(18);
            m_n37 = (GList)GetChildAt(19);
            m_n68 = (GTextField)GetChildAt(20);
            m_n80 = (UI_FiveBaseShow)GetChildAt(21);
            m_n81 = (GGroup)GetChildAt(22);
            m_n13 = (GTextField)GetChildAt(23);
            m_n14 = (GTextField)GetChildAt(24);
            m_n15 = (GTextField)GetChildAt(25);
            // Slots 26 to 28 are three UI_BackStoryItem children of one type, so reordering them
            // in the package binds the wrong field without any cast error.
            m_n18 = (UI_BackStoryItem)GetChildAt(26);
            m_n39 = (UI_BackStoryItem)GetChildAt(27);
            m_n41 = (UI_BackStoryItem)GetChildAt(28);
            m_n23 = (GGroup)GetChildAt(29);
            m_n32 = (GTextField)GetChildAt(30);
            m_n76 = (UI_Button_iconOnly)GetChildAt(31);
            m_NameGroup = (GGroup)GetChildAt(32);
            m_n118 = (GImage)GetChildAt(33);
            m_n119 = (GTextField)GetChildAt(34);
            m_n152 = (UI_Button_iconOnly)GetChildAt(35);
            m_n34 = (GGroup)GetChildAt(36);
            m_n43 = (GImage)GetChildAt(37);
            m_n44 = (GTextField)GetChildAt(38);
            m_n45 = (GList)GetChildAt(39);
            m_CantDo = (GGroup)GetChildAt(40);
            m_n48 = (UI_WndBnt)GetChildAt(41);
            m_n78 = (UI_WndBnt)GetChildAt(42);
            m_n146 = (GGroup)GetChildAt(43);
            m_n143 = (UI_JuanzouPanel)GetChildAt(44);
            // m_ExpAni and m_Door take transition slots 0 and 1, counted separately from the
            // children and the controllers.
            m_ExpAni = GetTransitionAt(0);
            m_Door = GetTransitionAt(1);
        }
    }
}
