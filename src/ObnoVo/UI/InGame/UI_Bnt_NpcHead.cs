/*
 * Wraps the InGame package's Bnt_NpcHead button, the largest binding here. Once the base builds
 * the component, ConstructFromXML reads six controllers, nineteen children and one transition by
 * position. Two of the children are nested custom components: UI_HeadProgressBar and
 * UI_FavourSlider2. Every field stays null until that method runs.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_NpcHead : GButton
	{
		public Controller m_button;
		public Controller m_Tip;
		public Controller m_Nei;
		public Controller m_MsgInfo;
		public Controller m_Vistor;
		public Controller m_Sex;
		public GImage m_Tip_2;
		public GImage m_TipP;
		public GTextField m_n11;
		public GGroup m_n12;
		public GImage m_n1;
		public UI_HeadProgressBar m_n9;
		public GTextField m_title;
		public GImage m_n39;
		public GImage m_n40;
		public GImage m_n36;
		public UI_FavourSlider2 m_Mood;
		public GImage m_sexicon;
		public GImage m_sexicon2;
		public GImage m_n45;
		public GImage m_ling;
		public GImage m_n30;
		public GImage m_n29;
		public GImage m_select;
		public GImage m_plus;
		public Transition m_t0;
		public const string URL = "ui://0xrxw6g7ubwd34";

		public static UI_Bnt_NpcHead CreateInstance()
		{
			return (UI_Bnt_NpcHead)UIPackage.CreateObject("InGame","Bnt_NpcHead");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// The controllers are read from indices 0 to 5 in their own list. Swapping two of them
			// in the design would not fail, because every one is a plain Controller; only the
			// meaning of the fields would change.
			m_button = GetControllerAt(0);
			m_Tip = GetControllerAt(1);
			m_Nei = GetControllerAt(2);
			m_MsgInfo = GetControllerAt(3);
			m_Vistor = GetControllerAt(4);
			m_Sex = GetControllerAt(5);
			// Children 0 to 18 are read in design order. Inserting or moving a child shifts every
			// later index, so a cast throws or a field points at the wrong object.
			m_Tip_2 = (GImage)GetChildAt(0);
			m_TipP = (GImage)GetChildAt(1);
			m_n11 = (GTextField)GetChildAt(2);
			m_n12 = (GGroup)GetChildAt(3);
			m_n1 = (GImage)GetChildAt(4);
			m_n9 = (UI_HeadProgressBar)GetChildAt(5);
			m_title = (GTextField)GetChildAt(6);
			m_n39 = (GImage)GetChildAt(7);
			m_n40 = (GImage)GetChildAt(8);
			m_n36 = (GImage)GetChildAt(9);
			m_Mood = (UI_FavourSlider2)GetChildAt(10);
			// Both sex icons are GImage, so reordering them passes the casts but swaps which field
			// holds which image.
			m_sexicon = (GImage)GetChildAt(11);
			m_sexicon2 = (GImage)GetChildAt(12);
			m_n45 = (GImage)GetChildAt(13);
			m_ling = (GImage)GetChildAt(14);
			m_n30 = (GImage)GetChildAt(15);
			m_n29 = (GImage)GetChildAt(16);
			m_select = (GImage)GetChildAt(17);
			m_plus = (GImage)GetChildAt(18);
			m_t0 = GetTransitionAt(0);
		}
	}
}
