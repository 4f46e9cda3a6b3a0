/*
 * Wraps the InGame package's AchievementBnt button in typed fields. CreateInstance builds it from
 * the package. While it is built, ConstructFromXML stores its first controller and first seven
 * children, by position, in the public fields, which stay null until then.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_AchievementBnt : GButton
	{
		public Controller m_Mode;
		public GImage m_n196;
		public GLoader m_icon;
		public GImage m_n202;
		public GImage m_jindu;
		public GGroup m_n203;
		public GImage m_n200;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7ipulht";

		public static UI_AchievementBnt CreateInstance()
		{
			// The InGame package must already be loaded; if the object created is not this class,
			// the cast throws InvalidCastException.
			return (UI_AchievementBnt)UIPackage.CreateObject("InGame","AchievementBnt");
		}

		public override void ConstructFromXML(XML xml)
		{
			// The base call comes first because it creates the children and controllers that the
			// index lookups below read.
			base.ConstructFromXML(xml);

			m_Mode = GetControllerAt(0);
			m_n196 = (GImage)GetChildAt(0);
			m_icon = (GLoader)GetChildAt(1);
			m_n202 = (GImage)GetChildAt(2);
			m_jindu = (GImage)GetChildAt(3);
			m_n203 = (GGroup)GetChildAt(4);
			m_n200 = (GImage)GetChildAt(5);
			m_title = (GTextField)GetChildAt(6);
		}
	}
}
