/*
 * Binds the "WindowShowPic" component as a GButton, so the whole view gets button behaviour such
 * as click events. ConstructFromXML maps its graph, text field and image by child index after the
 * base build.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowShowPic : GButton
    {
        public GGraph m_n73;
        public GTextField m_n70;
        public GImage m_n72;
        public const string URL = "ui://0xrxw6g7qt1q4s";

        public UI_WindowShowPic()
        {
        }

        public static UI_WindowShowPic CreateInstance()
        {
            return (UI_WindowShowPic)UIPackage.CreateObject("InGame", "WindowShowPic");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);
            m_n73 = (GGraph)GetChildAt(0);
            m_n70 = (GTextField)GetChildAt(1);
            m_n72 = (GImage)GetChildAt(2);
        }
    }
}
