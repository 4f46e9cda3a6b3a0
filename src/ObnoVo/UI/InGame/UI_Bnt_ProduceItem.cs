/*
 * Wraps the InGame package's Bnt_ProduceItem button. ConstructFromXML binds four controllers and
 * fifteen children by position. Among the children are the nested components UI_Button_iconOnly,
 * UI_FiveForceFlag, two UI_BuildingProduceBnt and UI_BuildingProduceLoop.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_ProduceItem : GButton
	{
		public Controller m_button;
		public Controller m_SelectStuff;
		public Controller m_Del;
		public Controller m_Need;
		public GImage m_n20;
		public GLoader m_icon;
		public GImage m_loading;
		public GImage m_n21;
		public GTextField m_title;
		public GTextField m_count;
		public UI_Button_iconOnly m_Stuff;
		public GImage m_n15;
		public GTextField m_n16;
		public GGroup m_n17;
		public GGraph m_n18;
		public UI_FiveForceFlag m_Element;
		public UI_BuildingProduceBnt m_n14;
		public UI_BuildingProduceBnt m_Up;
		public UI_BuildingProduceLoop m_Loop;
		public const string URL = "ui://0xrxw6g7hdhl1q";

		public static UI_Bnt_ProduceItem CreateInstance()
		{
			return (UI_Bnt_ProduceItem)UIPackage.CreateObject("InGame","Bnt_ProduceItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// The controllers are m_button, m_SelectStuff, m_Del and m_Need, at indices 0 to 3;
			// all are plain Controller, so their order is checked by nothing.
			m_button = GetControllerAt(0);
			m_SelectStuff = GetControllerAt(1);
			m_Del = GetControllerAt(2);
			m_Need = GetControllerAt(3);
			m_n20 = (GImage)GetChildAt(0);
			m_icon = (GLoader)GetChildAt(1);
			m_loading = (GImage)GetChildAt(2);
			m_n21 = (GImage)GetChildAt(3);
			m_title = (GTextField)GetChildAt(4);
			m_count = (GTextField)GetChildAt(5);
			m_Stuff = (UI_Button_iconOnly)GetChildAt(6);
			m_n15 = (GImage)GetChildAt(7);
			m_n16 = (GTextField)GetChildAt(8);
			m_n17 = (GGroup)GetChildAt(9);
			m_n18 = (GGraph)GetChildAt(10);
			m_Element = (UI_FiveForceFlag)GetChildAt(11);
			// Children 12 and 13 have the same type, so swapping them in the design passes both
			// casts but swaps what m_n14 and m_Up refer to.
			m_n14 = (UI_BuildingProduceBnt)GetChildAt(12);
			m_Up = (UI_BuildingProduceBnt)GetChildAt(13);
			// The last child read is index 14; any later children stay unbound.
			m_Loop = (UI_BuildingProduceLoop)GetChildAt(14);
		}
	}
}
