/*
 * Binds the InGame WndBnt_Fuxuan button. Once the base class has built it from XML,
 * ConstructFromXML caches the button controller, three images and the title text, and reordering
 * children in the package would break these casts.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_Fuxuan : GButton
	{
		public Controller m_button;
		public GImage m_n6;
		public GImage m_n1;
		public GImage m_n7;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7jj174z";

		public static UI_WndBnt_Fuxuan CreateInstance()
		{
			return (UI_WndBnt_Fuxuan)UIPackage.CreateObject("InGame", "WndBnt_Fuxuan");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n6 = (GImage)GetChildAt(0);
			m_n1 = (GImage)GetChildAt(1);
			m_n7 = (GImage)GetChildAt(2);
			m_title = (GTextField)GetChildAt(3);
		}
	}
}
