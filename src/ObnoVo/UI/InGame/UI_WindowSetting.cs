/*
 * Binds the "WindowSetting" component of the "InGame" package, a GComponent with 24 children and
 * no controllers. CreateInstance creates it. ConstructFromXML lets the base build the tree, then
 * casts each child by index into sliders, checkboxes, combo boxes, buttons, text fields and one
 * GTextInput. The fields stay null until that call.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSetting : GComponent
    {
        public UI_WindowFrame m_frame;
        public GImage m_n120;
        public UI_SliderH m_music;
        public GTextField m_n92;
        public UI_SliderH m_voice;
        public GTextField m_n94;
        public UI_SliderH m_uiscale;
        public GTextField m_n97;
        public UI_Button m_n105;
        public GTextField m_n106;
        public UI_Button m_n107;
        public GTextField m_n108;
        public GTextField m_n111;
        public UI_ComboBox m_n113;
        public UI_Checkbox m_n114;
        public UI_SliderH m_save;
        public GTextField m_n115;
        public GTextField m_n116;
        public UI_Checkbox m_n117;
        public UI_Checkbox m_n118;
        public UI_ComboBox m_n119;
        public UI_Checkbox m_n121;
        public UI_Button m_n123;
        /// <summary>
        /// Declared last and read last, at index 23, even though its number is lower than its
        /// neighbours'. The index, not the name, decides which child it gets.
        /// </summary>
        public GTextInput m_n112;
        public const string URL = "ui://0xrxw6g7f4upcl";

        public UI_WindowSetting()
        {
        }

        public static UI_WindowSetting CreateInstance()
        {
            return (UI_WindowSetting)UIPackage.CreateObject("InGame", "WindowSetting");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_n120 = (GImage)GetChildAt(1);
            // The sliders sit at even indexes, each followed by a GTextField: m_music at 2,
            // m_voice at 4 and m_uiscale at 6.
            m_music = (UI_SliderH)GetChildAt(2);
            m_n92 = (GTextField)GetChildAt(3);
            m_voice = (UI_SliderH)GetChildAt(4);
            m_n94 = (GTextField)GetChildAt(5);
            m_uiscale = (UI_SliderH)GetChildAt(6);
            m_n97 = (GTextField)GetChildAt(7);
            m_n105 = (UI_Button)GetChildAt(8);
            m_n106 = (GTextField)GetChildAt(9);
            m_n107 = (UI_Button)GetChildAt(10);
            m_n108 = (GTextField)GetChildAt(11);
            m_n111 = (GTextField)GetChildAt(12);
            m_n113 = (UI_ComboBox)GetChildAt(13);
            m_n114 = (UI_Checkbox)GetChildAt(14);
            // m_save is a UI_SliderH at 15. It comes after the checkbox at 14, not next to the
            // other sliders.
            m_save = (UI_SliderH)GetChildAt(15);
            m_n115 = (GTextField)GetChildAt(16);
            m_n116 = (GTextField)GetChildAt(17);
            m_n117 = (UI_Checkbox)GetChildAt(18);
            m_n118 = (UI_Checkbox)GetChildAt(19);
            m_n119 = (UI_ComboBox)GetChildAt(20);
            m_n121 = (UI_Checkbox)GetChildAt(21);
            m_n123 = (UI_Button)GetChildAt(22);
            m_n112 = (GTextInput)GetChildAt(23);
        }
    }
}
