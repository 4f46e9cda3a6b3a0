/*
 * Binds the "WindowSelectThing" component of the "InGame" package to two fields: the frame at
 * child 0 and the m_things list at child 1. Both are set by ConstructFromXML after the base build.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSelectThing : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_things;
        public const string URL = "ui://0xrxw6g7s29t2v";

        public UI_WindowSelectThing()
        {
        }

        public static UI_WindowSelectThing CreateInstance()
        {
            return (UI_WindowSelectThing)UIPackage.CreateObject("InGame", "WindowSelectThing");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_things = (GList)GetChildAt(1);
        }
    }
}
