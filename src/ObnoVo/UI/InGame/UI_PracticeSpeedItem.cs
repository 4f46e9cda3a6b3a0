/*
 * Binds the InGame package's PracticeSpeedItem button to typed fields: a Mode controller, an image
 * and two text fields.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_PracticeSpeedItem : GButton
	{
		public Controller m_Mode;
		public GImage m_n204;
		public GTextField m_title;
		public GTextField m_n203;
		public const string URL = "ui://0xrxw6g7tvk1aq";

		public UI_PracticeSpeedItem()
		{
		}

		public static UI_PracticeSpeedItem CreateInstance()
		{
			return (UI_PracticeSpeedItem)UIPackage.CreateObject("InGame", "PracticeSpeedItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// Controller index 0 and child index 0 come from separate lists, and both start
			// counting at zero.
			m_Mode = GetControllerAt(0);
			m_n204 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
			m_n203 = (GTextField)GetChildAt(2);
		}
	}
}
