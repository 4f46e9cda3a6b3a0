/*
 * Wraps the InGame package's BntGongTitle button. Its first controller and its first child, a
 * GGraph shape, are bound by position after the base builds them.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_BntGongTitle : GButton
	{
		public Controller m_button;
		public GGraph m_n0;
		public const string URL = "ui://0xrxw6g7fevgb6";

		public static UI_BntGongTitle CreateInstance()
		{
			return (UI_BntGongTitle)UIPackage.CreateObject("InGame","BntGongTitle");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n0 = (GGraph)GetChildAt(0);
		}
	}
}
