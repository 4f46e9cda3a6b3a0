/*
 * Wraps the InGame package's Bnt_Stuff button. ConstructFromXML binds two controllers and seven
 * children by position, including a nested UI_FiveForceFlag and a GList.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_Stuff : GButton
	{
		public Controller m_button;
		public Controller m_Mode;
		public GImage m_n28;
		public GLoader m_icon;
		public GTextField m_count;
		public UI_FiveForceFlag m_Fouls;
		public GTextField m_title;
		public GImage m_n33;
		public GList m_n16;
		public const string URL = "ui://0xrxw6g7qah594";

		public static UI_Bnt_Stuff CreateInstance()
		{
			return (UI_Bnt_Stuff)UIPackage.CreateObject("InGame","Bnt_Stuff");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_Mode = GetControllerAt(1);
			m_n28 = (GImage)GetChildAt(0);
			m_icon = (GLoader)GetChildAt(1);
			m_count = (GTextField)GetChildAt(2);
			m_Fouls = (UI_FiveForceFlag)GetChildAt(3);
			m_title = (GTextField)GetChildAt(4);
			m_n33 = (GImage)GetChildAt(5);
			// Child 6 must be a GList; its items are not touched here and are left for callers to
			// fill.
			m_n16 = (GList)GetChildAt(6);
		}
	}
}
