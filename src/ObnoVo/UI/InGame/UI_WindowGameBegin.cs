/*
 * Wraps the InGame WindowGameBegin button; after the base GButton setup, ConstructFromXML caches a
 * graph, a text field and two transitions.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowGameBegin : FairyGUI.GButton
	{
		public FairyGUI.GGraph m_n73;
		public FairyGUI.GTextField m_title;
		public FairyGUI.Transition m_leave;
		public FairyGUI.Transition m_enter;
		public const string URL = "ui://0xrxw6g79fbec3";

		public static UI_WindowGameBegin CreateInstance()
		{
			return (UI_WindowGameBegin)FairyGUI.UIPackage.CreateObject("InGame", "WindowGameBegin");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_n73 = (FairyGUI.GGraph)GetChildAt(0);
			m_title = (FairyGUI.GTextField)GetChildAt(1);
			// Transition 0 goes to m_leave and 1 to m_enter, the reverse of the order the fields
			// are declared in.
			m_leave = GetTransitionAt(0);
			m_enter = GetTransitionAt(1);
		}
	}
}
