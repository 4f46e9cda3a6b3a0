/*
 * Binds the InGame package's Com_Fengshui label, built on GLabel. ConstructFromXML runs the base
 * setup, then stores two controllers and three children by index. The title at slot 0 is a rich
 * text field, not a plain one.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Com_Fengshui : GLabel
    {
        public Controller m_Fs;
        public Controller m_Mode;
        public GRichTextField m_title;
        public GGraph m_n22;
        public GImage m_n20;

        public const string URL = "ui://0xrxw6g7dfsa4x";

        public UI_Com_Fengshui()
        {
        }

        public static UI_Com_Fengshui CreateInstance()
        {
            // This throws InvalidCastException if the object built for Com_Fengshui is not a
            // UI_Com_Fengshui.
            return (UI_Com_Fengshui)UIPackage.CreateObject("InGame", "Com_Fengshui");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // m_Fs and m_Mode are controllers 0 and 1; they are matched by index only.
            m_Fs = GetControllerAt(0);
            m_Mode = GetControllerAt(1);
            // The cast needs a GRichTextField, so a plain text field at slot 0 makes construction
            // throw.
            m_title = (GRichTextField)GetChildAt(0);
            m_n22 = (GGraph)GetChildAt(1);
            m_n20 = (GImage)GetChildAt(2);
        }
    }
}
