/*
 * Binds the InGame WndBnt_StorySelect button. Its title is cast to GRichTextField rather than
 * GTextField, so the package child at index 1 must be a rich text field or the cast throws.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WndBnt_StorySelect : GButton
	{
		public Controller m_button;
		public GImage m_n6;
		public GRichTextField m_title;
		public const string URL = "ui://0xrxw6g7nd594m";

		public static UI_WndBnt_StorySelect CreateInstance()
		{
			return (UI_WndBnt_StorySelect)UIPackage.CreateObject("InGame", "WndBnt_StorySelect");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n6 = (GImage)GetChildAt(0);
			m_title = (GRichTextField)GetChildAt(1);
		}
	}
}
