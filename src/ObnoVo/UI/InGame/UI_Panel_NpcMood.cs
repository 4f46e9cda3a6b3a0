/*
 * Binds the InGame package's Panel_NpcMood component (a favour slider, a list, an image and a text
 * field) to typed fields by child position, after the base class builds the children.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Panel_NpcMood : GComponent
	{
		public UI_FavourSlider m_n76;
		public GList m_n77;
		public GImage m_n81;
		public GTextField m_n82;
		public const string URL = "ui://0xrxw6g7do0z3f";

		public UI_Panel_NpcMood()
		{
		}

		public static UI_Panel_NpcMood CreateInstance()
		{
			return (UI_Panel_NpcMood)UIPackage.CreateObject("InGame", "Panel_NpcMood");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n76 = (UI_FavourSlider)GetChildAt(0);
			m_n77 = (GList)GetChildAt(1);
			m_n81 = (GImage)GetChildAt(2);
			m_n82 = (GTextField)GetChildAt(3);
		}
	}
}
