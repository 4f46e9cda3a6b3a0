/*
 * Binds the InGame WndBnt_Menu button, which has two controllers, button at index 0 and MsgIcon at
 * 1, plus an icon loader, a title and an image, all looked up by index after the base build.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_Menu : GButton
	{
		public Controller m_button;
		public Controller m_MsgIcon;
		public GLoader m_icon;
		public GTextField m_title;
		public GImage m_n7;
		public const string URL = "ui://0xrxw6g7nele25";

		public static UI_WndBnt_Menu CreateInstance()
		{
			return (UI_WndBnt_Menu)UIPackage.CreateObject("InGame", "WndBnt_Menu");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_MsgIcon = GetControllerAt(1);
			m_icon = (GLoader)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
			m_n7 = (GImage)GetChildAt(2);
		}
	}
}
