/*
 * Wraps a FairyGUI label from the InGame package, binding one controller and the text field at
 * child position 0 once the base label has been built from the XML.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcInfoListItem : GLabel
    {
        public Controller m_Mode;
        public GTextField m_title;
        public const string URL = "ui://0xrxw6g7izp428";

        public static UI_NpcInfoListItem CreateInstance()
        {
            return (UI_NpcInfoListItem)UIPackage.CreateObject("InGame", "NpcInfoListItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Mode = GetControllerAt(0);
            m_title = (GTextField)GetChildAt(0);
        }
    }
}
