/*
 * Wraps the InGame WindowGameMain component. CreateInstance has UIPackage build it;
 * ConstructFromXML lets the base class create everything, then reads controller 0, children 0 to
 * 35 and transition 0 into typed fields. Several children are project panels such as UI_TimePanel,
 * UI_MiniMap and UI_PanelTeach, and many are GList, so the layout's child order and the casts here
 * must stay in step.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowGameMain : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_TopShow;
		public FairyGUI.GList m_TopMenu;
		public FairyGUI.GList m_lisNpcs;
		public FairyGUI.GList m_gameplay;
		public FairyGUI.GTextField m_n32;
		public FairyGUI.GImage m_pauseicon;
		public UI_Panel_HeadMsg m_HeadMsg;
		public UI_Bagua m_guanxing;
		public UI_TimePanel m_Clock;
		public FairyGUI.GImage m_n44;
		public FairyGUI.GTextField m_n43;
		public FairyGUI.GTextField m_n99;
		public FairyGUI.GGroup m_n60;
		public FairyGUI.GImage m_n93;
		public FairyGUI.GList m_task;
		public FairyGUI.GTextField m_n98;
		public FairyGUI.GGroup m_n94;
		public FairyGUI.GList m_weathers;
		public UI_sesson m_sesson;
		public FairyGUI.GList m_msg;
		public FairyGUI.GTextField m_n100;
		public UI_WndBnt_MenuBuild m_buildbnt;
		public UI_GameMainList m_MainList;
		public FairyGUI.GImage m_n67;
		public FairyGUI.GList m_cmds;
		public FairyGUI.GGroup m_n70;
		public UI_panel_resneed m_ResNeed;
		public UI_Panel_ThingInfo m_thinginfo;
		public UI_Button_iconOnly m_ShowElement;
		public UI_FiveElement m_n79;
		public UI_PanelTeach m_TeachPanel;
		public UI_fengshuiView m_ElementShow;
		public FairyGUI.GTextField m_n90;
		public FairyGUI.GList m_MainMenu;
		public UI_panel_Res m_resfull;
		public UI_MiniMap m_n102;
		public UI_WndBnt_Menu m_n103;
		public FairyGUI.Transition m_t0;
		public const string URL = "ui://0xrxw6g7el231y";

		/// <summary>
		/// The cast works only when the package item resolves to UI_WindowGameMain; a null from
		/// CreateObject would come back as null.
		/// </summary>
		public static UI_WindowGameMain CreateInstance()
		{
			return (UI_WindowGameMain)FairyGUI.UIPackage.CreateObject("InGame", "WindowGameMain");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			// Runs before the lookups because it creates the children, controller and transition
			// they read.
			base.ConstructFromXML(xml);

			m_TopShow = GetControllerAt(0);
			// Children 0 to 2 are all GList; reordering them would still pass the casts but leave
			// the fields pointing at the wrong lists.
			m_TopMenu = (FairyGUI.GList)GetChildAt(0);
			m_lisNpcs = (FairyGUI.GList)GetChildAt(1);
			m_gameplay = (FairyGUI.GList)GetChildAt(2);
			m_n32 = (FairyGUI.GTextField)GetChildAt(3);
			m_pauseicon = (FairyGUI.GImage)GetChildAt(4);
			m_HeadMsg = (UI_Panel_HeadMsg)GetChildAt(5);
			m_guanxing = (UI_Bagua)GetChildAt(6);
			m_Clock = (UI_TimePanel)GetChildAt(7);
			m_n44 = (FairyGUI.GImage)GetChildAt(8);
			m_n43 = (FairyGUI.GTextField)GetChildAt(9);
			m_n99 = (FairyGUI.GTextField)GetChildAt(10);
			// Each GGroup here (indexes 11, 15 and 24) is itself a child and takes its own index
			// between the elements around it.
			m_n60 = (FairyGUI.GGroup)GetChildAt(11);
			m_n93 = (FairyGUI.GImage)GetChildAt(12);
			m_task = (FairyGUI.GList)GetChildAt(13);
			m_n98 = (FairyGUI.GTextField)GetChildAt(14);
			m_n94 = (FairyGUI.GGroup)GetChildAt(15);
			m_weathers = (FairyGUI.GList)GetChildAt(16);
			m_sesson = (UI_sesson)GetChildAt(17);
			m_msg = (FairyGUI.GList)GetChildAt(18);
			m_n100 = (FairyGUI.GTextField)GetChildAt(19);
			m_buildbnt = (UI_WndBnt_MenuBuild)GetChildAt(20);
			m_MainList = (UI_GameMainList)GetChildAt(21);
			m_n67 = (FairyGUI.GImage)GetChildAt(22);
			m_cmds = (FairyGUI.GList)GetChildAt(23);
			m_n70 = (FairyGUI.GGroup)GetChildAt(24);
			m_ResNeed = (UI_panel_resneed)GetChildAt(25);
			m_thinginfo = (UI_Panel_ThingInfo)GetChildAt(26);
			m_ShowElement = (UI_Button_iconOnly)GetChildAt(27);
			m_n79 = (UI_FiveElement)GetChildAt(28);
			m_TeachPanel = (UI_PanelTeach)GetChildAt(29);
			m_ElementShow = (UI_fengshuiView)GetChildAt(30);
			m_n90 = (FairyGUI.GTextField)GetChildAt(31);
			m_MainMenu = (FairyGUI.GList)GetChildAt(32);
			m_resfull = (UI_panel_Res)GetChildAt(33);
			m_n102 = (UI_MiniMap)GetChildAt(34);
			// Index 35 is the last child read, so the component needs at least 36 children in this
			// order.
			m_n103 = (UI_WndBnt_Menu)GetChildAt(35);
			m_t0 = GetTransitionAt(0);
		}
	}
}
