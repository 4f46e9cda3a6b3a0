/*
 * Exposes the parts of the InGame WindowTalk button as fields. CreateInstance asks UIPackage for
 * the component and casts it. The base ConstructFromXML builds the children, then the override
 * picks twelve of them and the first transition by index. Any reordering of children in the
 * package shifts these indices.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WindowTalk : GButton
	{
		public GGraph m_n68;
		public GImage m_n64;
		public GImage m_n67;
		public GTextField m_Title;
		public GTextField m_Txt;
		public GImage m_n69;
		public GImage m_n71;
		public GImage m_n72;
		public GImage m_n73;
		public GLoader m_icon;
		public UI_WndBnt_Menu m_n75;
		public GGroup m_n74;
		public Transition m_t0;
		public const string URL = "ui://0xrxw6g7c0egho";

		public static UI_WindowTalk CreateInstance()
		{
			return (UI_WindowTalk)UIPackage.CreateObject("InGame", "WindowTalk");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_n68 = (GGraph)GetChildAt(0);
			m_n64 = (GImage)GetChildAt(1);
			m_n67 = (GImage)GetChildAt(2);
			m_Title = (GTextField)GetChildAt(3);
			m_Txt = (GTextField)GetChildAt(4);
			m_n69 = (GImage)GetChildAt(5);
			m_n71 = (GImage)GetChildAt(6);
			m_n72 = (GImage)GetChildAt(7);
			m_n73 = (GImage)GetChildAt(8);
			m_icon = (GLoader)GetChildAt(9);
			m_n75 = (UI_WndBnt_Menu)GetChildAt(10);
			m_n74 = (GGroup)GetChildAt(11);
			// Transitions are numbered separately from children, so index 0 here means the first
			// transition.
			m_t0 = GetTransitionAt(0);
		}
	}
}
