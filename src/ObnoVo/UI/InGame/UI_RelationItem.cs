/*
 * Binds the InGame package's RelationItem button to typed fields: a Sex controller, a button
 * controller, images, a name text field and a group, each fetched by index after the base build.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_RelationItem : GButton
	{
		public Controller m_Sex;
		public Controller m_button;
		public GImage m_n25;
		public GTextField m_n22;
		public GImage m_n19;
		public GTextField m_rname;
		public GGroup m_n24;
		public GImage m_n20;
		public GImage m_n21;
		public const string URL = "ui://0xrxw6g7n0ppic";

		public UI_RelationItem()
		{
		}

		public static UI_RelationItem CreateInstance()
		{
			return (UI_RelationItem)UIPackage.CreateObject("InGame", "RelationItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// Sex is controller 0 and the button controller is 1. Swapping their order in the
			// layout would swap what these two fields hold.
			m_Sex = GetControllerAt(0);
			m_button = GetControllerAt(1);
			m_n25 = (GImage)GetChildAt(0);
			m_n22 = (GTextField)GetChildAt(1);
			m_n19 = (GImage)GetChildAt(2);
			m_rname = (GTextField)GetChildAt(3);
			m_n24 = (GGroup)GetChildAt(4);
			m_n20 = (GImage)GetChildAt(5);
			m_n21 = (GImage)GetChildAt(6);
		}
	}
}
