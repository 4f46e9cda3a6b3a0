/*
 * Wraps the InGame package's bnt_resneed button. ConstructFromXML reads no controller; it binds
 * four children and one transition, m_t0, by position.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_bnt_resneed : GButton
	{
		public GImage m_n77;
		public GImage m_n80;
		public GLoader m_icon;
		public GTextField m_title;
		public Transition m_t0;
		public const string URL = "ui://0xrxw6g7j9ml99";

		public static UI_bnt_resneed CreateInstance()
		{
			return (UI_bnt_resneed)UIPackage.CreateObject("InGame","bnt_resneed");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n77 = (GImage)GetChildAt(0);
			m_n80 = (GImage)GetChildAt(1);
			m_icon = (GLoader)GetChildAt(2);
			m_title = (GTextField)GetChildAt(3);
			// The transition list is indexed apart from the children, so m_t0 comes from
			// transition 0.
			m_t0 = GetTransitionAt(0);
		}
	}
}
