/*
 * Wraps the InGame package's bnt_building button. ConstructFromXML binds two controllers, m_button
 * and m_Need, and eight children by position.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_bnt_building : GButton
	{
		public Controller m_button;
		public Controller m_Need;
		public GImage m_n86;
		public GLoader m_icon;
		public GTextField m_title;
		public UI_FiveForceFlag m_Element;
		public GImage m_n88;
		public GTextField m_n89;
		public GGroup m_n90;
		public GImage m_wegame;
		public const string URL = "ui://0xrxw6g7qah58y";

		public static UI_bnt_building CreateInstance()
		{
			return (UI_bnt_building)UIPackage.CreateObject("InGame","bnt_building");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_Need = GetControllerAt(1);
			m_n86 = (GImage)GetChildAt(0);
			m_icon = (GLoader)GetChildAt(1);
			m_title = (GTextField)GetChildAt(2);
			// Child 3 must be a UI_FiveForceFlag, the same nested type used by Bnt_ProduceItem and
			// Bnt_Stuff.
			m_Element = (UI_FiveForceFlag)GetChildAt(3);
			m_n88 = (GImage)GetChildAt(4);
			m_n89 = (GTextField)GetChildAt(5);
			m_n90 = (GGroup)GetChildAt(6);
			// The image at index 7 is the last child bound.
			m_wegame = (GImage)GetChildAt(7);
		}
	}
}
