/*
 * Wraps the InGame package's Bnt_EquipItem button. ConstructFromXML binds one controller and four
 * children by position, including the image m_loading and the loader m_icon.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_EquipItem : GButton
	{
		public Controller m_button;
		public GImage m_n1;
		public GTextField m_title;
		public GImage m_loading;
		public GLoader m_icon;
		public const string URL = "ui://0xrxw6g7k0zi4c";

		public static UI_Bnt_EquipItem CreateInstance()
		{
			return (UI_Bnt_EquipItem)UIPackage.CreateObject("InGame","Bnt_EquipItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n1 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
			m_loading = (GImage)GetChildAt(2);
			m_icon = (GLoader)GetChildAt(3);
		}
	}
}
