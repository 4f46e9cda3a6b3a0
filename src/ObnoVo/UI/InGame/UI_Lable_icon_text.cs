/*
 * FairyGUI label class for the InGame package's Lable_icon_text component. CreateInstance builds
 * it from the package. ConstructFromXML binds the first controller as m_Mode, a loader at child 0
 * and a title text field at child 1.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_Lable_icon_text : GLabel
    {
        public Controller m_Mode;
        public GLoader m_icon;
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7xn50k1";

        public UI_Lable_icon_text()
        {
        }

        public static UI_Lable_icon_text CreateInstance()
        {
            return (UI_Lable_icon_text)UIPackage.CreateObject("InGame", "Lable_icon_text");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The controller and the children are looked up by index, so the layout must keep this
            // order.
            m_Mode = GetControllerAt(0);
            m_icon = (GLoader)GetChildAt(0);
            m_title = (GTextField)GetChildAt(1);
        }
    }
}
