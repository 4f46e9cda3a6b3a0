/*
 * Wraps the InGame WindowBrokenNeck component. CreateInstance has UIPackage build it;
 * ConstructFromXML lets the base class create the display list, then reads three controllers and
 * 39 children (indexes 0 to 38) into typed fields. The children mix plain FairyGUI types with
 * project classes such as UI_FiveForceFlag, UI_RichText and UI_GodCount, each cast by position, so
 * the window's layout and this method must list the same types in the same order.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowBrokenNeck : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_Mode;
		public FairyGUI.Controller m_Select;
		public FairyGUI.Controller m_A;
		public UI_WindowFrame m_frame;
		public FairyGUI.GTextField m_neckname;
		public UI_FiveForceFlag m_element;
		public FairyGUI.GImage m_n214;
		public FairyGUI.GImage m_n207;
		public FairyGUI.GTextField m_n153;
		public FairyGUI.GTextField m_n189;
		public FairyGUI.GList m_ps;
		public FairyGUI.GGroup m_n159;
		public FairyGUI.GImage m_n211;
		public FairyGUI.GTextField m_n148;
		public FairyGUI.GImage m_n161;
		public FairyGUI.GList m_itemcost;
		public FairyGUI.GGroup m_NeedItem;
		public FairyGUI.GImage m_n160;
		public FairyGUI.GTextField m_n147;
		public FairyGUI.GImage m_n162;
		public UI_RichText m_rescost;
		public FairyGUI.GGroup m_NeedRes;
		public FairyGUI.GImage m_n167;
		public UI_RichText m_n175;
		public FairyGUI.GGroup m_neckdesc;
		public UI_RichText m_n187;
		public FairyGUI.GGroup m_descG;
		public UI_Button m_cancel;
		public FairyGUI.GImage m_n209;
		public FairyGUI.GList m_keyps;
		public FairyGUI.GTextField m_n190;
		public FairyGUI.GGroup m_select;
		public UI_Button m_n145;
		public FairyGUI.GTextField m_time;
		public FairyGUI.GGroup m_n212;
		public FairyGUI.GImage m_n215;
		public FairyGUI.GTextField m_n216;
		public UI_FiveForceFlag m_cloudelement;
		public FairyGUI.GGroup m_n217;
		public UI_ElementProgressBar m_n222;
		public UI_MainMenuBnt m_n223;
		public UI_GodCount m_n226;
		public const string URL = "ui://0xrxw6g7jr2h3l";

		/// <summary>
		/// The cast succeeds only if the InGame item WindowBrokenNeck resolves to this class; a
		/// null result from CreateObject would pass through the cast as null.
		/// </summary>
		public static UI_WindowBrokenNeck CreateInstance()
		{
			return (UI_WindowBrokenNeck)FairyGUI.UIPackage.CreateObject("InGame", "WindowBrokenNeck");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			// The base call must run first: it creates the children, controllers and transitions
			// that every lookup below reads.
			base.ConstructFromXML(xml);

			// Controllers 0 to 2 come from their own list, so they do not shift the child indexes.
			m_Mode = GetControllerAt(0);
			m_Select = GetControllerAt(1);
			m_A = GetControllerAt(2);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_neckname = (FairyGUI.GTextField)GetChildAt(1);
			m_element = (UI_FiveForceFlag)GetChildAt(2);
			m_n214 = (FairyGUI.GImage)GetChildAt(3);
			m_n207 = (FairyGUI.GImage)GetChildAt(4);
			m_n153 = (FairyGUI.GTextField)GetChildAt(5);
			m_n189 = (FairyGUI.GTextField)GetChildAt(6);
			m_ps = (FairyGUI.GList)GetChildAt(7);
			// Groups are children too, so each GGroup uses up an index (8, 13, 18, 21, 23, 28, 31,
			// 35) between the elements around it.
			m_n159 = (FairyGUI.GGroup)GetChildAt(8);
			m_n211 = (FairyGUI.GImage)GetChildAt(9);
			m_n148 = (FairyGUI.GTextField)GetChildAt(10);
			m_n161 = (FairyGUI.GImage)GetChildAt(11);
			m_itemcost = (FairyGUI.GList)GetChildAt(12);
			m_NeedItem = (FairyGUI.GGroup)GetChildAt(13);
			m_n160 = (FairyGUI.GImage)GetChildAt(14);
			m_n147 = (FairyGUI.GTextField)GetChildAt(15);
			m_n162 = (FairyGUI.GImage)GetChildAt(16);
			m_rescost = (UI_RichText)GetChildAt(17);
			m_NeedRes = (FairyGUI.GGroup)GetChildAt(18);
			m_n167 = (FairyGUI.GImage)GetChildAt(19);
			m_n175 = (UI_RichText)GetChildAt(20);
			m_neckdesc = (FairyGUI.GGroup)GetChildAt(21);
			m_n187 = (UI_RichText)GetChildAt(22);
			m_descG = (FairyGUI.GGroup)GetChildAt(23);
			m_cancel = (UI_Button)GetChildAt(24);
			m_n209 = (FairyGUI.GImage)GetChildAt(25);
			m_keyps = (FairyGUI.GList)GetChildAt(26);
			m_n190 = (FairyGUI.GTextField)GetChildAt(27);
			m_select = (FairyGUI.GGroup)GetChildAt(28);
			m_n145 = (UI_Button)GetChildAt(29);
			m_time = (FairyGUI.GTextField)GetChildAt(30);
			m_n212 = (FairyGUI.GGroup)GetChildAt(31);
			m_n215 = (FairyGUI.GImage)GetChildAt(32);
			m_n216 = (FairyGUI.GTextField)GetChildAt(33);
			m_cloudelement = (UI_FiveForceFlag)GetChildAt(34);
			m_n217 = (FairyGUI.GGroup)GetChildAt(35);
			m_n222 = (UI_ElementProgressBar)GetChildAt(36);
			m_n223 = (UI_MainMenuBnt)GetChildAt(37);
			// Index 38 is the last one read, so the component needs at least 39 children in this
			// order.
			m_n226 = (UI_GodCount)GetChildAt(38);
		}
	}
}
