/*
 * Wraps the InGame package's BangInfoLable label. After the base builds it, the label's first two
 * children, an image and a text field, are bound by position; no controller is read.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_BangInfoLable : GLabel
	{
		public GImage m_n82;
		public GTextField m_title;
		public const string URL = "ui://0xrxw6g7kufsk0";

		public static UI_BangInfoLable CreateInstance()
		{
			return (UI_BangInfoLable)UIPackage.CreateObject("InGame","BangInfoLable");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n82 = (GImage)GetChildAt(0);
			m_title = (GTextField)GetChildAt(1);
		}
	}
}
