/*
 * Binds the InGame package's ResTreeNode button, a tree row, to typed fields for its indent graph,
 * expand triangle, title, images, icon loader and group.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_ResTreeNode : GButton
	{
		public Controller m_button;
		public GImage m_n17;
		public GGraph m_indent;
		public UI_TreeTriangle m_expandButton;
		public GTextField m_title;
		public GImage m_n13;
		public GImage m_n14;
		public GLoader m_icon;
		public GGroup m_n16;
		public const string URL = "ui://0xrxw6g7j9ml9c";

		public UI_ResTreeNode()
		{
		}

		public static UI_ResTreeNode CreateInstance()
		{
			return (UI_ResTreeNode)UIPackage.CreateObject("InGame", "ResTreeNode");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_n17 = (GImage)GetChildAt(0);
			// indent and expandButton are the child names FairyGUI's GTree looks up in a node's
			// cell to set indentation and to toggle expansion.
			m_indent = (GGraph)GetChildAt(1);
			m_expandButton = (UI_TreeTriangle)GetChildAt(2);
			m_title = (GTextField)GetChildAt(3);
			m_n13 = (GImage)GetChildAt(4);
			m_n14 = (GImage)GetChildAt(5);
			m_icon = (GLoader)GetChildAt(6);
			m_n16 = (GGroup)GetChildAt(7);
		}
	}
}
