/*
 * Wraps the InGame package's bnt_buildType button. ConstructFromXML binds its first controller and
 * two children, an image and a text field, by position.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_bnt_buildType : GButton
	{
		public Controller m_button;
		public GImage m_n73;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7qah58x";

		public static UI_bnt_buildType CreateInstance()
		{
			return (UI_bnt_buildType)UIPackage.CreateObject("InGame","bnt_buildType");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n73 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
		}
	}
}
