/*
 * Wraps the InGame package's BntPlaceMiWen button. ConstructFromXML binds two controllers and two
 * children by position, with the text field first and the loader second.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_BntPlaceMiWen : GButton
	{
		public Controller m_button;
		public Controller m_PlaceKind;
		public GTextField m_title;
		public GLoader m_icon;
		public const string URL = "ui://0xrxw6g7x04x4o";

		public static UI_BntPlaceMiWen CreateInstance()
		{
			return (UI_BntPlaceMiWen)UIPackage.CreateObject("InGame","BntPlaceMiWen");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_PlaceKind = GetControllerAt(1);
			m_title = (GTextField)GetChildAt(0);
			m_icon = (GLoader)GetChildAt(1);
		}
	}
}
