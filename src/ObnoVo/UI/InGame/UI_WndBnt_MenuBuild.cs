/*
 * Binds the InGame WndBnt_MenuBuild button. CreateInstance creates it through UIPackage, then
 * ConstructFromXML caches its button controller, two images, icon loader and title by index, which
 * works only because the base class has built the children first.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_MenuBuild : GButton
	{
		public Controller m_button;
		public GImage m_n9;
		public GImage m_n8;
		public GLoader m_icon;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7qah58v";

		public static UI_WndBnt_MenuBuild CreateInstance()
		{
			return (UI_WndBnt_MenuBuild)UIPackage.CreateObject("InGame", "WndBnt_MenuBuild");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n9 = (GImage)GetChildAt(0);
			m_n8 = (GImage)GetChildAt(1);
			m_icon = (GLoader)GetChildAt(2);
			m_title = (GTextField)GetChildAt(3);
		}
	}
}
