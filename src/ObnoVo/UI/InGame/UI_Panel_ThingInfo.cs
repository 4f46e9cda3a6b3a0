/*
 * Binds the InGame package's Panel_ThingInfo component to typed fields: three controllers,
 * sixty-two children and one transition. The children include command and magic button lists, an
 * HP bar, several sliders, combat buttons, feng-shui widgets, an NPC progress display and many
 * groups. CreateInstance asks the package to build the component. ConstructFromXML then runs the
 * base build and pulls every child out by index, so the field order mirrors the layout's child
 * order from 0 to 61.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Panel_ThingInfo : GComponent
	{
		public Controller m_Mode;
		public Controller m_ExInfo;
		public Controller m_Priority;
		public GImage m_n34;
		public GRichTextField m_n35;
		public GGroup m_n36;
		public GImage m_n127;
		public GImage m_n6;
		public GImage m_n128;
		public GList m_cmdbnts;
		public UI_ProgressBar_Hp m_Hp;
		public GList m_Producelist;
		public GRichTextField m_n12;
		public UI_FiveForceFlag m_n16;
		public GTextField m_count;
		public UI_NormalSlider m_n39;
		public GTextField m_n41;
		public GGroup m_MindState;
		public GTextField m_n45;
		public GList m_n47;
		public GGroup m_pra;
		public GList m_npcjineng;
		public UI_ComboBox m_Permission;
		public GList m_buffs;
		public UI_Com_Fengshui m_fengshui;
		public UI_Button_iconOnly m_n60;
		public GList m_Level;
		public GImage m_n72;
		public GList m_magicbnts;
		public GGroup m_magicplane;
		public UI_FavourSlider m_n28;
		public GTextField m_n40;
		public GGroup m_n74;
		public UI_NormalSlider m_lingvalue;
		public GTextField m_n76;
		public GTextField m_n102;
		public GGroup m_LingG;
		public GRichTextField m_lvl;
		public GList m_NpcInfoBnts;
		public UI_FabaoSlider m_fabaoLing;
		public GGroup m_fabao;
		public UI_Button_Atk m_atk;
		public UI_Button_Atk m_atkleave;
		public UI_Button_Atk m_def;
		public UI_Button_Target m_target;
		public GGroup m_atkPanel;
		public UI_FightInfoLable m_n109;
		public UI_FightInfoLable m_n110;
		public UI_FightInfoLable m_n112;
		public UI_FightInfoLable m_n114;
		public GGraph m_n116;
		public UI_Com_Fengshui m_Roomfengshui;
		public GGraph m_n130;
		public GGroup m_RoomFengshuiGroup;
		public GImage m_n118;
		public GGroup m_RoomGroup;
		public GTextField m_n120;
		public UI_ElementProgressBar m_NpcProgressBar;
		public GTextField m_NpcProgressName;
		public GTextField m_NpcProgressValue;
		public GGroup m_NpcProgress;
		public UI_Button_iconOnly m_n24;
		public UI_Body_P m_zhuji;
		public GImage m_n134;
		public GList m_n131;
		public Transition m_Change;
		public const string URL = "ui://0xrxw6g7snk12t";

		public UI_Panel_ThingInfo()
		{
		}

		public static UI_Panel_ThingInfo CreateInstance()
		{
			return (UI_Panel_ThingInfo)UIPackage.CreateObject("InGame", "Panel_ThingInfo");
		}

		/// <summary>
		/// Runs while the package builds the object. Before it the fields are null; afterwards each
		/// one refers to a live child.
		/// </summary>
		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// Controllers are read from their own index list, 0 to 2, kept apart from the
			// children, so their order in the layout matters as well.
			m_Mode = GetControllerAt(0);
			m_ExInfo = GetControllerAt(1);
			m_Priority = GetControllerAt(2);
			m_n34 = (GImage)GetChildAt(0);
			m_n35 = (GRichTextField)GetChildAt(1);
			// A group is itself a child and takes an index, so every later index counts it.
			m_n36 = (GGroup)GetChildAt(2);
			m_n127 = (GImage)GetChildAt(3);
			m_n6 = (GImage)GetChildAt(4);
			m_n128 = (GImage)GetChildAt(5);
			m_cmdbnts = (GList)GetChildAt(6);
			// Casts to project classes such as UI_ProgressBar_Hp succeed only if the package
			// creates those children as these classes. A plain FairyGUI object here throws
			// InvalidCastException.
			m_Hp = (UI_ProgressBar_Hp)GetChildAt(7);
			m_Producelist = (GList)GetChildAt(8);
			m_n12 = (GRichTextField)GetChildAt(9);
			m_n16 = (UI_FiveForceFlag)GetChildAt(10);
			m_count = (GTextField)GetChildAt(11);
			m_n39 = (UI_NormalSlider)GetChildAt(12);
			m_n41 = (GTextField)GetChildAt(13);
			m_MindState = (GGroup)GetChildAt(14);
			m_n45 = (GTextField)GetChildAt(15);
			m_n47 = (GList)GetChildAt(16);
			m_pra = (GGroup)GetChildAt(17);
			m_npcjineng = (GList)GetChildAt(18);
			m_Permission = (UI_ComboBox)GetChildAt(19);
			m_buffs = (GList)GetChildAt(20);
			m_fengshui = (UI_Com_Fengshui)GetChildAt(21);
			m_n60 = (UI_Button_iconOnly)GetChildAt(22);
			m_Level = (GList)GetChildAt(23);
			m_n72 = (GImage)GetChildAt(24);
			m_magicbnts = (GList)GetChildAt(25);
			m_magicplane = (GGroup)GetChildAt(26);
			m_n28 = (UI_FavourSlider)GetChildAt(27);
			m_n40 = (GTextField)GetChildAt(28);
			m_n74 = (GGroup)GetChildAt(29);
			m_lingvalue = (UI_NormalSlider)GetChildAt(30);
			m_n76 = (GTextField)GetChildAt(31);
			m_n102 = (GTextField)GetChildAt(32);
			m_LingG = (GGroup)GetChildAt(33);
			m_lvl = (GRichTextField)GetChildAt(34);
			m_NpcInfoBnts = (GList)GetChildAt(35);
			m_fabaoLing = (UI_FabaoSlider)GetChildAt(36);
			m_fabao = (GGroup)GetChildAt(37);
			// m_atk, m_atkleave and m_def share the UI_Button_Atk class, so only their positions,
			// 38 to 40, tell them apart.
			m_atk = (UI_Button_Atk)GetChildAt(38);
			m_atkleave = (UI_Button_Atk)GetChildAt(39);
			m_def = (UI_Button_Atk)GetChildAt(40);
			m_target = (UI_Button_Target)GetChildAt(41);
			m_atkPanel = (GGroup)GetChildAt(42);
			// The four fight labels take consecutive slots 43 to 46, so inserting a child before
			// them moves every one.
			m_n109 = (UI_FightInfoLable)GetChildAt(43);
			m_n110 = (UI_FightInfoLable)GetChildAt(44);
			m_n112 = (UI_FightInfoLable)GetChildAt(45);
			m_n114 = (UI_FightInfoLable)GetChildAt(46);
			m_n116 = (GGraph)GetChildAt(47);
			m_Roomfengshui = (UI_Com_Fengshui)GetChildAt(48);
			m_n130 = (GGraph)GetChildAt(49);
			m_RoomFengshuiGroup = (GGroup)GetChildAt(50);
			m_n118 = (GImage)GetChildAt(51);
			m_RoomGroup = (GGroup)GetChildAt(52);
			m_n120 = (GTextField)GetChildAt(53);
			m_NpcProgressBar = (UI_ElementProgressBar)GetChildAt(54);
			m_NpcProgressName = (GTextField)GetChildAt(55);
			m_NpcProgressValue = (GTextField)GetChildAt(56);
			m_NpcProgress = (GGroup)GetChildAt(57);
			m_n24 = (UI_Button_iconOnly)GetChildAt(58);
			m_zhuji = (UI_Body_P)GetChildAt(59);
			m_n134 = (GImage)GetChildAt(60);
			m_n131 = (GList)GetChildAt(61);
			// The only transition, read by transition index. It is stored here, not played.
			m_Change = GetTransitionAt(0);
		}
	}
}
