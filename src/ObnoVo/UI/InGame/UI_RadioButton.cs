/*
 * Binds the InGame package's RadioButton to typed fields: a controller, three images and the title
 * text.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_RadioButton : GButton
	{
		public Controller m_button;
		public GImage m_n1;
		public GImage m_n4;
		public GImage m_n3;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7hdhl1b";

		public UI_RadioButton()
		{
		}

		public static UI_RadioButton CreateInstance()
		{
			return (UI_RadioButton)UIPackage.CreateObject("InGame", "RadioButton");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// GButton drives a controller named button for its up, down and selected looks. This
			// field takes the first controller in the layout.
			m_button = GetControllerAt(0);
			m_n1 = (GImage)GetChildAt(0);
			m_n4 = (GImage)GetChildAt(1);
			m_n3 = (GImage)GetChildAt(2);
			m_title = (GTextField)GetChildAt(3);
		}
	}
}
