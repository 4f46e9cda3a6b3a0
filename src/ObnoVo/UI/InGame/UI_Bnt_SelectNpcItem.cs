/*
 * Wraps the InGame package's Bnt_SelectNpcItem button. ConstructFromXML binds three controllers
 * (m_button, m_Nei, m_Sex) and ten children by position. Child 3 is a nested UI_HeadProgressBar.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_SelectNpcItem : GButton
	{
		public Controller m_button;
		public Controller m_Nei;
		public Controller m_Sex;
		public GImage m_n19;
		public GImage m_n34;
		public GImage m_n37;
		public UI_HeadProgressBar m_n38;
		public GTextField m_title;
		public GImage m_n40;
		public GImage m_n41;
		public GImage m_sexicon;
		public GImage m_sexicon2;
		public GImage m_n44;
		public const string URL = "ui://0xrxw6g7fevgbf";

		public static UI_Bnt_SelectNpcItem CreateInstance()
		{
			return (UI_Bnt_SelectNpcItem)UIPackage.CreateObject("InGame","Bnt_SelectNpcItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_Nei = GetControllerAt(1);
			m_Sex = GetControllerAt(2);
			m_n19 = (GImage)GetChildAt(0);
			m_n34 = (GImage)GetChildAt(1);
			m_n37 = (GImage)GetChildAt(2);
			// The cast requires a UI_HeadProgressBar to sit at child 3.
			m_n38 = (UI_HeadProgressBar)GetChildAt(3);
			m_title = (GTextField)GetChildAt(4);
			m_n40 = (GImage)GetChildAt(5);
			m_n41 = (GImage)GetChildAt(6);
			// Children 7 and 8 are both GImage, so their order must match the design or the two
			// sex icon fields swap with no error.
			m_sexicon = (GImage)GetChildAt(7);
			m_sexicon2 = (GImage)GetChildAt(8);
			m_n44 = (GImage)GetChildAt(9);
		}
	}
}
