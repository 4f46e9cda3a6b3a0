/*
 * Wraps the InGame WindowHelp component; after the base build, ConstructFromXML caches children 0
 * to 3: a frame, an image, a list and a UI_RichTextHelp.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowHelp : FairyGUI.GComponent
	{
		public UI_WindowFrame m_frame;
		public FairyGUI.GImage m_n91;
		public FairyGUI.GList m_menu;
		public UI_RichTextHelp m_Text;
		public const string URL = "ui://0xrxw6g79fbec4";

		public static UI_WindowHelp CreateInstance()
		{
			return (UI_WindowHelp)FairyGUI.UIPackage.CreateObject("InGame", "WindowHelp");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n91 = (FairyGUI.GImage)GetChildAt(1);
			m_menu = (FairyGUI.GList)GetChildAt(2);
			// Casting to UI_RichTextHelp requires child 3 to have been created as that class.
			m_Text = (UI_RichTextHelp)GetChildAt(3);
		}
	}
}
