/*
 * Wraps the InGame MoonAndSun component, binding its first controller and its first child image to
 * fields once the base class has built them from XML.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_MoonAndSun : GComponent
    {
        public Controller m_Mode;
        public GImage m_n0;

        public const string URL = "ui://0xrxw6g78ccvi1";

        public UI_MoonAndSun()
        {
        }

        public static UI_MoonAndSun CreateInstance()
        {
            return (UI_MoonAndSun)UIPackage.CreateObject("InGame", "MoonAndSun");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Controllers and children are indexed separately, so both index 0 lookups are valid
            // together.
            m_Mode = GetControllerAt(0);
            m_n0 = (GImage)GetChildAt(0);
        }
    }
}
