/*
 * Wraps the InGame npcFightSeting component; CreateInstance builds it from the package by name,
 * and ConstructFromXML binds its first child image.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_npcFightSeting : GComponent
    {
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g7n0bdtq";

        public UI_npcFightSeting()
        {
        }

        public static UI_npcFightSeting CreateInstance()
        {
            return (UI_npcFightSeting)UIPackage.CreateObject("InGame", "npcFightSeting");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Reads child 0 after the base call has created it; a non-image there makes the cast
            // throw.
            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
