/*
 * Wraps the InGame WindowEquip label; ConstructFromXML runs the base build and then reads
 * controller 0 and children 0 to 16 into fields, twelve of them UI_Bnt_EquipItem slots interleaved
 * with a loader, a text field, a list and a checkbox, so the positional casts depend on that exact
 * mix.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowEquip : FairyGUI.GLabel
	{
		public FairyGUI.Controller m_Mode;
		public UI_WindowFrame m_frame;
		public FairyGUI.GLoader m_mod;
		public UI_Bnt_EquipItem m_hat;
		public UI_Bnt_EquipItem m_FlyFabao;
		public UI_Bnt_EquipItem m_treasure1;
		public UI_Bnt_EquipItem m_treasure2;
		public FairyGUI.GTextField m_n89;
		public FairyGUI.GList m_n87;
		public UI_Bnt_EquipItem m_clothes;
		public UI_Bnt_EquipItem m_trousers;
		public UI_Bnt_EquipItem m_Weapon;
		public UI_Bnt_EquipItem m_AtkFabao;
		public UI_Bnt_EquipItem m_miji;
		public UI_Bnt_EquipItem m_fu1;
		public UI_Bnt_EquipItem m_fu2;
		public UI_Bnt_EquipItem m_fu3;
		public UI_Checkbox m_n97;
		public const string URL = "ui://0xrxw6g7k0zi4b";

		public static UI_WindowEquip CreateInstance()
		{
			return (UI_WindowEquip)FairyGUI.UIPackage.CreateObject("InGame", "WindowEquip");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_Mode = GetControllerAt(0);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_mod = (FairyGUI.GLoader)GetChildAt(1);
			// The slot fields are plain positional casts; swapping two slots in the package layout
			// swaps what these fields point to without any error, since both children have the
			// same type.
			m_hat = (UI_Bnt_EquipItem)GetChildAt(2);
			m_FlyFabao = (UI_Bnt_EquipItem)GetChildAt(3);
			m_treasure1 = (UI_Bnt_EquipItem)GetChildAt(4);
			m_treasure2 = (UI_Bnt_EquipItem)GetChildAt(5);
			m_n89 = (FairyGUI.GTextField)GetChildAt(6);
			m_n87 = (FairyGUI.GList)GetChildAt(7);
			m_clothes = (UI_Bnt_EquipItem)GetChildAt(8);
			m_trousers = (UI_Bnt_EquipItem)GetChildAt(9);
			m_Weapon = (UI_Bnt_EquipItem)GetChildAt(10);
			m_AtkFabao = (UI_Bnt_EquipItem)GetChildAt(11);
			m_miji = (UI_Bnt_EquipItem)GetChildAt(12);
			m_fu1 = (UI_Bnt_EquipItem)GetChildAt(13);
			m_fu2 = (UI_Bnt_EquipItem)GetChildAt(14);
			m_fu3 = (UI_Bnt_EquipItem)GetChildAt(15);
			// Index 16 is the last one, so the layout needs at least 17 children.
			m_n97 = (UI_Checkbox)GetChildAt(16);
		}
	}
}
