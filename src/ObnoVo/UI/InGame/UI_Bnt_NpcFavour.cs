/*
 * Wraps the InGame package's Bnt_NpcFavour button. ConstructFromXML binds one controller and five
 * children by position. Index 3 is a nested UI_ElementProgressBar and index 4 a group.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_NpcFavour : GButton
	{
		public Controller m_button;
		public GImage m_n86;
		public GImage m_n90;
		public GTextField m_title;
		public UI_ElementProgressBar m_n89;
		public GGroup m_n88;
		public const string URL = "ui://0xrxw6g7jq2v2c";

		public static UI_Bnt_NpcFavour CreateInstance()
		{
			return (UI_Bnt_NpcFavour)UIPackage.CreateObject("InGame","Bnt_NpcFavour");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n86 = (GImage)GetChildAt(0);
			m_n90 = (GImage)GetChildAt(1);
			m_title = (GTextField)GetChildAt(2);
			// This cast requires the package to create a UI_ElementProgressBar at child 3; any
			// other class makes it throw.
			m_n89 = (UI_ElementProgressBar)GetChildAt(3);
			m_n88 = (GGroup)GetChildAt(4);
		}
	}
}
