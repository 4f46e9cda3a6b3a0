/*
 * Wraps a FairyGUI label from the InGame package, binding an image at slot 0 and a title child at
 * slot 1. The title is a GRichTextField, so text set on it can carry rich-text markup.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace ObnoVo.UI.InGame
{
    public class UI_Panel_HeadMsg : GLabel
    {
        public GImage m_n35;
        public GRichTextField m_title;
        public const string URL = "ui://0xrxw6g7qffm4v";

        public static UI_Panel_HeadMsg CreateInstance()
        {
            return (UI_Panel_HeadMsg)UIPackage.CreateObject("InGame", "Panel_HeadMsg");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_n35 = (GImage)GetChildAt(0);
            m_title = (GRichTextField)GetChildAt(1);
        }
    }
}
