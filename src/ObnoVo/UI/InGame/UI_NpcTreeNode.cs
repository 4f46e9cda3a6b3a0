/*
 * Binds a FairyGUI button from the InGame package, taking three controllers and nine children
 * after the base button has set itself up from the same XML.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcTreeNode : GButton
    {
        public Controller m_button;
        public Controller m_Mode;
        public Controller m_Sex;
        public GGraph m_n5;
        public GGraph m_indent;
        public UI_bnt_kicknpc m_n11;
        public GImage m_n12;
        public GTextField m_title;
        public UI_TreeTriangle m_expandButton;
        public GImage m_sexicon;
        public GImage m_sexicon2;
        public GGroup m_n18;
        public const string URL = "ui://0xrxw6g7fuvb3n";

        public static UI_NpcTreeNode CreateInstance()
        {
            return (UI_NpcTreeNode)UIPackage.CreateObject("InGame", "NpcTreeNode");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // GButton switches a controller named button between its up, down and over pages, so
            // this field shares that pressed and hover state.
            m_button = GetControllerAt(0);
            m_Mode = GetControllerAt(1);
            m_Sex = GetControllerAt(2);
            m_n5 = (GGraph)GetChildAt(0);
            // If this node serves as a FairyGUI GTree item, the tree looks up children named
            // indent and expandButton, sizing the first by depth and wiring the second to expand
            // or collapse.
            m_indent = (GGraph)GetChildAt(1);
            m_n11 = (UI_bnt_kicknpc)GetChildAt(2);
            m_n12 = (GImage)GetChildAt(3);
            m_title = (GTextField)GetChildAt(4);
            m_expandButton = (UI_TreeTriangle)GetChildAt(5);
            m_sexicon = (GImage)GetChildAt(6);
            m_sexicon2 = (GImage)GetChildAt(7);
            m_n18 = (GGroup)GetChildAt(8);
        }
    }
}
