/*
 * Binds the InGame package's PanelTeach button component to typed fields, so callers reach its
 * title and description text, images, state controller and Update transition without looking each
 * one up by name.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_PanelTeach : GButton
	{
		public Controller m_button;
		public GImage m_n88;
		public GTextField m_title;
		public GImage m_n90;
		public GImage m_n91;
		public GTextField m_desc;
		public GGraph m_n94;
		public Transition m_Update;
		public const string URL = "ui://0xrxw6g7h1t8bx";

		public UI_PanelTeach()
		{
		}

		public static UI_PanelTeach CreateInstance()
		{
			// The cast throws InvalidCastException unless the package builds PanelTeach as this
			// class.
			return (UI_PanelTeach)UIPackage.CreateObject("InGame", "PanelTeach");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n88 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
			m_n90 = (GImage)GetChildAt(2);
			m_n91 = (GImage)GetChildAt(3);
			m_desc = (GTextField)GetChildAt(4);
			m_n94 = (GGraph)GetChildAt(5);
			m_Update = GetTransitionAt(0);
		}
	}
}
