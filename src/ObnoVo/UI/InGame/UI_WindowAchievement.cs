/*
 * Wraps the InGame WindowAchievement label; CreateInstance builds it through UIPackage, and
 * ConstructFromXML pulls twelve children, indexes 0 to 11, into typed fields once the base GLabel
 * has created them, so those fields stay null until construction finishes.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowAchievement : FairyGUI.GLabel
	{
		public UI_WindowFrame m_frame;
		public FairyGUI.GImage m_n34;
		public FairyGUI.GList m_n36;
		public UI_Button m_n37;
		public UI_Button m_n38;
		public FairyGUI.GImage m_n35;
		public FairyGUI.GList m_n32;
		public FairyGUI.GImage m_n44;
		public FairyGUI.GImage m_n45;
		public FairyGUI.GImage m_n42;
		public FairyGUI.GImage m_n43;
		public FairyGUI.GTextField m_n46;
		public const string URL = "ui://0xrxw6g7ipulhr";

		public static UI_WindowAchievement CreateInstance()
		{
			return (UI_WindowAchievement)FairyGUI.UIPackage.CreateObject("InGame", "WindowAchievement");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			// Each cast relies on the child order in the package definition; moving an element
			// there shifts every later index and can make a cast throw InvalidCastException.
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n34 = (FairyGUI.GImage)GetChildAt(1);
			m_n36 = (FairyGUI.GList)GetChildAt(2);
			m_n37 = (UI_Button)GetChildAt(3);
			m_n38 = (UI_Button)GetChildAt(4);
			m_n35 = (FairyGUI.GImage)GetChildAt(5);
			m_n32 = (FairyGUI.GList)GetChildAt(6);
			m_n44 = (FairyGUI.GImage)GetChildAt(7);
			m_n45 = (FairyGUI.GImage)GetChildAt(8);
			m_n42 = (FairyGUI.GImage)GetChildAt(9);
			m_n43 = (FairyGUI.GImage)GetChildAt(10);
			m_n46 = (FairyGUI.GTextField)GetChildAt(11);
		}
	}
}
