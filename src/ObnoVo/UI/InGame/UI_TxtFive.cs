/*
 * Wraps the InGame TxtFive button; once the base class has built the children, ConstructFromXML
 * casts child 0 to a text field and keeps it in m_title.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_TxtFive : FairyGUI.GButton
	{
		public FairyGUI.GTextField m_title;
		public const string URL = "ui://0xrxw6g7mgpdhe";

		public static UI_TxtFive CreateInstance()
		{
			return (UI_TxtFive)FairyGUI.UIPackage.CreateObject("InGame", "TxtFive");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_title = (FairyGUI.GTextField)GetChildAt(0);
		}
	}
}
