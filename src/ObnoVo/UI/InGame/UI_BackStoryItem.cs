/*
 * Wraps the InGame package's BackStoryItem label, a GLabel rather than a button. ConstructFromXML
 * lets the base build the content, then keeps its first controller and first two children in
 * public fields.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_BackStoryItem : GLabel
	{
		public Controller m_Mode;
		public GImage m_n19;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7lfk7a6";

		public static UI_BackStoryItem CreateInstance()
		{
			return (UI_BackStoryItem)UIPackage.CreateObject("InGame","BackStoryItem");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_Mode = GetControllerAt(0);
			m_n19 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
		}
	}
}
