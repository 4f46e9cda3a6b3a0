/*
 * Binds the InGame WndBnt_NpcGenerate button. It caches the button controller at controller index
 * 0, the Mode controller at 1, two images and the title once the base class has built them;
 * controller and child indices are separate lists.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_NpcGenerate : GButton
	{
		public Controller m_button;
		public Controller m_Mode;
		public GImage m_n6;
		public GImage m_n8;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7izp429";

		public static UI_WndBnt_NpcGenerate CreateInstance()
		{
			return (UI_WndBnt_NpcGenerate)UIPackage.CreateObject("InGame", "WndBnt_NpcGenerate");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_Mode = GetControllerAt(1);
			m_n6 = (GImage)GetChildAt(0);
			m_n8 = (GImage)GetChildAt(1);
			m_title = (GTextField)GetChildAt(2);
		}
	}
}
