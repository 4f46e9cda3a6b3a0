/*
 * Binds the InGame package's SchoolBall component to four images, including the ones named good
 * and bad, fetched by child index 0 to 3 after the base class builds them.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_SchoolBall : GComponent
	{
		public GImage m_n81;
		public GImage m_n84;
		public GImage m_good;
		public GImage m_bad;
		public const string URL = "ui://0xrxw6g7iue6bh";

		public UI_SchoolBall()
		{
		}

		public static UI_SchoolBall CreateInstance()
		{
			return (UI_SchoolBall)UIPackage.CreateObject("InGame", "SchoolBall");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n81 = (GImage)GetChildAt(0);
			m_n84 = (GImage)GetChildAt(1);
			m_good = (GImage)GetChildAt(2);
			m_bad = (GImage)GetChildAt(3);
		}
	}
}
