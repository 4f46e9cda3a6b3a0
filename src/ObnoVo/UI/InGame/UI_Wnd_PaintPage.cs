/*
 * Binds the InGame Wnd_PaintPage component. CreateInstance creates it through UIPackage, then
 * ConstructFromXML lets the base class build the children from XML and caches twenty of them by
 * index. These include the name, sex and age text fields, a list, a UI_FiveBaseShow, the graphs f1
 * and f2, a button and a checkbox.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_Wnd_PaintPage : GComponent
	{
		public GImage m_n0;
		public GTextField m_name;
		public GTextField m_sex;
		public GTextField m_age;
		public GList m_n4;
		public GTextField m_n5;
		public GTextField m_n7;
		public GTextField m_n8;
		public GTextField m_n9;
		public GTextField m_n10;
		public UI_FiveBaseShow m_n11;
		public GTextField m_n12;
		public GGraph m_f1;
		public GGraph m_f2;
		public GImage m_n16;
		public GTextField m_n17;
		public UI_Button m_n13;
		public UI_Checkbox m_n32;
		public GGroup m_n31;
		public GTextField m_n35;
		public const string URL = "ui://0xrxw6g7rz8yjr";

		public static UI_Wnd_PaintPage CreateInstance()
		{
			return (UI_Wnd_PaintPage)UIPackage.CreateObject("InGame", "Wnd_PaintPage");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_n0 = (GImage)GetChildAt(0);
			m_name = (GTextField)GetChildAt(1);
			m_sex = (GTextField)GetChildAt(2);
			m_age = (GTextField)GetChildAt(3);
			m_n4 = (GList)GetChildAt(4);
			// From here on, field names and indices diverge: m_n5 is child 5 but m_n7 is child 6,
			// so rely on the index passed to GetChildAt, not the number in the name.
			m_n5 = (GTextField)GetChildAt(5);
			m_n7 = (GTextField)GetChildAt(6);
			m_n8 = (GTextField)GetChildAt(7);
			m_n9 = (GTextField)GetChildAt(8);
			m_n10 = (GTextField)GetChildAt(9);
			m_n11 = (UI_FiveBaseShow)GetChildAt(10);
			m_n12 = (GTextField)GetChildAt(11);
			m_f1 = (GGraph)GetChildAt(12);
			m_f2 = (GGraph)GetChildAt(13);
			m_n16 = (GImage)GetChildAt(14);
			m_n17 = (GTextField)GetChildAt(15);
			m_n13 = (UI_Button)GetChildAt(16);
			m_n32 = (UI_Checkbox)GetChildAt(17);
			m_n31 = (GGroup)GetChildAt(18);
			m_n35 = (GTextField)GetChildAt(19);
		}
	}
}
