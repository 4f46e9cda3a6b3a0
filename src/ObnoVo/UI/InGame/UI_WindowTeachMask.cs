/*
 * Binds the InGame WindowTeachMask component, caching two graphs and two transitions after the
 * base build. Leave is transition 0 and enter is transition 1, so reordering them in the package
 * swaps what each field plays.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WindowTeachMask : GComponent
	{
		public GGraph m_n76;
		public GGraph m_Hole;
		public Transition m_leave;
		public Transition m_enter;
		public const string URL = "ui://0xrxw6g7fewjhd";

		public static UI_WindowTeachMask CreateInstance()
		{
			return (UI_WindowTeachMask)UIPackage.CreateObject("InGame", "WindowTeachMask");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_n76 = (GGraph)GetChildAt(0);
			m_Hole = (GGraph)GetChildAt(1);
			m_leave = GetTransitionAt(0);
			m_enter = GetTransitionAt(1);
		}
	}
}
