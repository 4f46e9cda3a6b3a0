/*
 * Binds the InGame package's Body_P progress bar to typed fields. ConstructFromXML first runs the
 * base GProgressBar setup, then stores one controller and ten children by position. Child slots 2
 * to 9 must hold UI_NickItem instances.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Body_P : GProgressBar
    {
        public Controller m_Mode;
        public GImage m_n81;
        public GImage m_bar_v;
        public UI_NickItem m_nick1;
        public UI_NickItem m_nick2;
        public UI_NickItem m_nick3;
        public UI_NickItem m_nick4;
        public UI_NickItem m_nick5;
        public UI_NickItem m_nick6;
        public UI_NickItem m_nick7;
        public UI_NickItem m_nick8;

        public const string URL = "ui://0xrxw6g7b6zr9q";

        public UI_Body_P()
        {
        }

        public static UI_Body_P CreateInstance()
        {
            // The result is cast to UI_Body_P, so this throws if FairyGUI builds some other type
            // for the Body_P item.
            return (UI_Body_P)UIPackage.CreateObject("InGame", "Body_P");
        }

        public override void ConstructFromXML(XML xml)
        {
            // This must run before the lookups, since the base call creates the children that
            // GetChildAt returns.
            base.ConstructFromXML(xml);

            m_Mode = GetControllerAt(0);
            m_n81 = (GImage)GetChildAt(0);
            m_bar_v = (GImage)GetChildAt(1);
            // m_nick1 to m_nick8 map to child slots 2 to 9 in order; slot n+1 holds m_nickn.
            m_nick1 = (UI_NickItem)GetChildAt(2);
            m_nick2 = (UI_NickItem)GetChildAt(3);
            m_nick3 = (UI_NickItem)GetChildAt(4);
            m_nick4 = (UI_NickItem)GetChildAt(5);
            m_nick5 = (UI_NickItem)GetChildAt(6);
            m_nick6 = (UI_NickItem)GetChildAt(7);
            m_nick7 = (UI_NickItem)GetChildAt(8);
            m_nick8 = (UI_NickItem)GetChildAt(9);
        }
    }
}
