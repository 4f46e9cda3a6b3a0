/*
 * Binds the InGame WndBnt2 button, caching its button controller, one image and its title text by
 * index after the base class has built them from the package XML.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt2 : GButton
	{
		public Controller m_button;
		public GImage m_n1;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7g14xgc";

		public static UI_WndBnt2 CreateInstance()
		{
			return (UI_WndBnt2)UIPackage.CreateObject("InGame", "WndBnt2");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n1 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
		}
	}
}
