/*
 * Binds a FairyGUI component from the InGame package to typed fields: two controllers, then seven
 * children at slots 0 to 6. The children include two lists and a UI_ComboBox, and they are bound
 * after the base class has built them.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcWorkCheckList : GComponent
    {
        public Controller m_Die;
        public Controller m_Title;
        public GImage m_n20;
        public GGraph m_n19;
        public GList m_n13;
        public GTextField m_n14;
        public GGraph m_n15;
        public GList m_n16;
        public UI_ComboBox m_n17;
        public const string URL = "ui://0xrxw6g7aigs2o";

        public static UI_NpcWorkCheckList CreateInstance()
        {
            return (UI_NpcWorkCheckList)UIPackage.CreateObject("InGame", "NpcWorkCheckList");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // m_Die and m_Title are found by slot, not by name, so the controller order in the
            // package decides which field gets which controller.
            m_Die = GetControllerAt(0);
            m_Title = GetControllerAt(1);
            m_n20 = (GImage)GetChildAt(0);
            m_n19 = (GGraph)GetChildAt(1);
            m_n13 = (GList)GetChildAt(2);
            m_n14 = (GTextField)GetChildAt(3);
            m_n15 = (GGraph)GetChildAt(4);
            m_n16 = (GList)GetChildAt(5);
            m_n17 = (UI_ComboBox)GetChildAt(6);
        }
    }
}
