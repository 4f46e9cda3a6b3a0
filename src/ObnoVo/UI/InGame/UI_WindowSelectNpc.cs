/*
 * Binds the "WindowSelectNpc" component. CreateInstance creates it from the "InGame" package, and
 * ConstructFromXML stores six children in typed fields, at indexes 0 to 5, once the GLabel base
 * has built them.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSelectNpc : GLabel
    {
        public UI_WindowFrame m_frame;
        public UI_Button m_n27;
        public GImage m_n30;
        public GList m_n25;
        public GTextField m_n34;
        public GTextField m_n35;
        public const string URL = "ui://0xrxw6g7do0z3b";

        public UI_WindowSelectNpc()
        {
        }

        public static UI_WindowSelectNpc CreateInstance()
        {
            return (UI_WindowSelectNpc)UIPackage.CreateObject("InGame", "WindowSelectNpc");
        }

        public override void ConstructFromXML(XML xml)
        {
            // Without this call first, GetChildAt would have no children to return.
            base.ConstructFromXML(xml);
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_n27 = (UI_Button)GetChildAt(1);
            m_n30 = (GImage)GetChildAt(2);
            m_n25 = (GList)GetChildAt(3);
            m_n34 = (GTextField)GetChildAt(4);
            m_n35 = (GTextField)GetChildAt(5);
        }
    }
}
