/*
 * FairyGUI label class for the InGame package's ItemTextOnlyWork component, created through
 * CreateInstance. ConstructFromXML binds the first controller and two children by index.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ItemTextOnlyWork : GLabel
    {
        public Controller m_HighLight;
        public GImage m_n0;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7r8njbw";

        public UI_ItemTextOnlyWork()
        {
        }

        public static UI_ItemTextOnlyWork CreateInstance()
        {
            return (UI_ItemTextOnlyWork)UIPackage.CreateObject("InGame", "ItemTextOnlyWork");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The layout's child order must match these indices: the image at 0 and the text field
            // at 1, or the casts fail.
            m_HighLight = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
