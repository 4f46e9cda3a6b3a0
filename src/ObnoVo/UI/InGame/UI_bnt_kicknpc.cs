/*
 * Wraps the InGame package's bnt_kicknpc button. ConstructFromXML binds one controller and one
 * image by position.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_bnt_kicknpc : GButton
	{
		public Controller m_button;
		public GImage m_n11;
		public const string URL = "ui://0xrxw6g7q2bi4p";

		public static UI_bnt_kicknpc CreateInstance()
		{
			return (UI_bnt_kicknpc)UIPackage.CreateObject("InGame","bnt_kicknpc");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n11 = (GImage)GetChildAt(0);
		}
	}
}
