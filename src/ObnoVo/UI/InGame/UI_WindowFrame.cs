/*
 * Wraps the InGame WindowFrame label, which WindowAchievement, WindowBang, WindowBrokenNeck and
 * the other windows here place at child 0; after the base build, ConstructFromXML reads four
 * controllers and children 0 to 7, ending with a UI_WindowCloseButton.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowFrame : FairyGUI.GLabel
	{
		public FairyGUI.Controller m_hasClose;
		public FairyGUI.Controller m_hasHead;
		public FairyGUI.Controller m_NoUpDown;
		public FairyGUI.Controller m_HeadStay;
		public FairyGUI.GImage m_n0;
		public FairyGUI.GImage m_n8;
		public FairyGUI.GLoader m_icon;
		public FairyGUI.GLoader m_n1;
		public FairyGUI.GGraph m_contentArea;
		public FairyGUI.GGraph m_dragArea;
		public FairyGUI.GTextField m_title;
		public UI_WindowCloseButton m_n5;
		public const string URL = "ui://0xrxw6g7hdhl1j";

		public static UI_WindowFrame CreateInstance()
		{
			return (UI_WindowFrame)FairyGUI.UIPackage.CreateObject("InGame", "WindowFrame");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_hasClose = GetControllerAt(0);
			m_hasHead = GetControllerAt(1);
			m_NoUpDown = GetControllerAt(2);
			m_HeadStay = GetControllerAt(3);
			m_n0 = (FairyGUI.GImage)GetChildAt(0);
			m_n8 = (FairyGUI.GImage)GetChildAt(1);
			m_icon = (FairyGUI.GLoader)GetChildAt(2);
			m_n1 = (FairyGUI.GLoader)GetChildAt(3);
			// m_contentArea and m_dragArea are both GGraph, so if these two traded places in the
			// layout, no cast error would show it.
			m_contentArea = (FairyGUI.GGraph)GetChildAt(4);
			m_dragArea = (FairyGUI.GGraph)GetChildAt(5);
			m_title = (FairyGUI.GTextField)GetChildAt(6);
			m_n5 = (UI_WindowCloseButton)GetChildAt(7);
		}
	}
}
