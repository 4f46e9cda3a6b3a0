/*
 * Binds the InGame package's WindowStory component to typed fields. CreateInstance builds it
 * through UIPackage, and ConstructFromXML, which runs during that build, caches six children by
 * position: the frame, an image, the description text, the selection list and two buttons.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WindowStory : GComponent
	{
		public UI_WindowFrame m_frame;
		public GImage m_n56;
		public UI_RichText m_desc;
		public GList m_selection;
		public UI_Button_iconOnly m_jump;
		public UI_Button_NpcData m_playerinfo;
		public const string URL = "ui://0xrxw6g7nd594k";

		public static UI_WindowStory CreateInstance()
		{
			return (UI_WindowStory)UIPackage.CreateObject("InGame", "WindowStory");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n56 = (GImage)GetChildAt(1);
			m_desc = (UI_RichText)GetChildAt(2);
			m_selection = (GList)GetChildAt(3);
			m_jump = (UI_Button_iconOnly)GetChildAt(4);
			m_playerinfo = (UI_Button_NpcData)GetChildAt(5);
		}
	}
}
