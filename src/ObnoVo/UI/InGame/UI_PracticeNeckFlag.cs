/*
 * Binds the InGame package's PracticeNeckFlag component (an image, a UI_WndBnt button and a text
 * field) to typed fields by child index, once the base construction has run.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_PracticeNeckFlag : GComponent
	{
		public GImage m_n153;
		public UI_WndBnt m_n159;
		public GTextField m_n160;
		public const string URL = "ui://0xrxw6g7tuo13j";

		public UI_PracticeNeckFlag()
		{
		}

		public static UI_PracticeNeckFlag CreateInstance()
		{
			return (UI_PracticeNeckFlag)UIPackage.CreateObject("InGame", "PracticeNeckFlag");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n153 = (GImage)GetChildAt(0);
			m_n159 = (UI_WndBnt)GetChildAt(1);
			m_n160 = (GTextField)GetChildAt(2);
		}
	}
}
