/*
 * Wraps the InGame WindowCloseButton; after the base GButton setup, ConstructFromXML caches
 * controller 0 and the loader at child 0, and UI_WindowFrame holds one of these as a child.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowCloseButton : FairyGUI.GButton
	{
		public FairyGUI.Controller m_button;
		public FairyGUI.GLoader m_icon;
		public const string URL = "ui://0xrxw6g7hdhl9";

		public static UI_WindowCloseButton CreateInstance()
		{
			return (UI_WindowCloseButton)FairyGUI.UIPackage.CreateObject("InGame", "WindowCloseButton");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_icon = (FairyGUI.GLoader)GetChildAt(0);
		}
	}
}
