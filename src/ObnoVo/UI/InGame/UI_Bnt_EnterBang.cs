/*
 * Wraps the InGame package's Bnt_EnterBang button. ConstructFromXML binds two controllers,
 * m_button and m_Mode, and three children by position.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bnt_EnterBang : GButton
	{
		public Controller m_button;
		public Controller m_Mode;
		public GImage m_n6;
		public GImage m_n8;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7puw9jx";

		public static UI_Bnt_EnterBang CreateInstance()
		{
			return (UI_Bnt_EnterBang)UIPackage.CreateObject("InGame","Bnt_EnterBang");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_Mode = GetControllerAt(1);
			m_n6 = (GImage)GetChildAt(0);
			m_n8 = (GImage)GetChildAt(1);
			m_title = (GTextField)GetChildAt(2);
		}
	}
}
