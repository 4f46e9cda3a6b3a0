/*
 * Wraps the InGame mini_npc component, binding its first controller and its single image child to
 * fields during construction from XML.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_mini_npc : GComponent
    {
        public Controller m_Mode;
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g7nyy5k4";

        public UI_mini_npc()
        {
        }

        public static UI_mini_npc CreateInstance()
        {
            return (UI_mini_npc)UIPackage.CreateObject("InGame", "mini_npc");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The controller list is separate from the child list, so index 0 is used for both.
            m_Mode = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
