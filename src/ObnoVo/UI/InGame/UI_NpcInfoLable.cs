/*
 * Wraps a FairyGUI label from the InGame package, binding an image and a text field at child
 * positions 0 and 1 after the base label has built its children.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcInfoLable : GLabel
    {
        public GImage m_n82;
        public GTextField m_title;
        public const string URL = "ui://0xrxw6g7lfk7a8";

        public static UI_NpcInfoLable CreateInstance()
        {
            return (UI_NpcInfoLable)UIPackage.CreateObject("InGame", "NpcInfoLable");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n82 = (GImage)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
