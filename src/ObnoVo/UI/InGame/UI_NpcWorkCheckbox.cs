/*
 * Binds a FairyGUI button from the InGame package: five controllers and nine children at slots 0
 * to 8 become typed fields once the base button has been built from the XML.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcWorkCheckbox : GButton
    {
        public Controller m_button;
        public Controller m_Love;
        public Controller m_VIP;
        public Controller m_HighLight;
        public Controller m_Doing;
        public GGraph m_n10;
        public GImage m_n1;
        public GImage m_n12;
        public GGraph m_n11;
        public GImage m_n3;
        public GGraph m_n9;
        public GImage m_n6;
        public GImage m_n13;
        public GTextField m_level;
        public const string URL = "ui://0xrxw6g7aigs2n";

        public static UI_NpcWorkCheckbox CreateInstance()
        {
            return (UI_NpcWorkCheckbox)UIPackage.CreateObject("InGame", "NpcWorkCheckbox");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Slot 0 holds the controller named button, which GButton drives for its pressed and
            // hover states.
            m_button = GetControllerAt(0);
            m_Love = GetControllerAt(1);
            m_VIP = GetControllerAt(2);
            m_HighLight = GetControllerAt(3);
            m_Doing = GetControllerAt(4);
            m_n10 = (GGraph)GetChildAt(0);
            m_n1 = (GImage)GetChildAt(1);
            m_n12 = (GImage)GetChildAt(2);
            m_n11 = (GGraph)GetChildAt(3);
            m_n3 = (GImage)GetChildAt(4);
            m_n9 = (GGraph)GetChildAt(5);
            m_n6 = (GImage)GetChildAt(6);
            m_n13 = (GImage)GetChildAt(7);
            // The eight children before this one are three GGraph and five GImage objects. A swap
            // between two children of the same type binds silently, while a swap between different
            // types throws InvalidCastException.
            m_level = (GTextField)GetChildAt(8);
        }
    }
}
