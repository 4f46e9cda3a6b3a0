/*
 * Binds the InGame WndBnt_NpcGenerate_H button, whose ConstructFromXML caches the button
 * controller, one image and the title text by index after the base class builds them from XML.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_NpcGenerate_H : GButton
	{
		public Controller m_button;
		public GImage m_n6;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7iue6bj";

		public static UI_WndBnt_NpcGenerate_H CreateInstance()
		{
			return (UI_WndBnt_NpcGenerate_H)UIPackage.CreateObject("InGame", "WndBnt_NpcGenerate_H");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n6 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
		}
	}
}
