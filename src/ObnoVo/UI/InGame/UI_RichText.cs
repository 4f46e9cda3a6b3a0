/*
 * Binds the InGame package's RichText label to its only child, a rich text field at index 0, after
 * the base class builds the component.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_RichText : GLabel
	{
		public GRichTextField m_title;
		public const string URL = "ui://0xrxw6g7nd594l";

		public UI_RichText()
		{
		}

		public static UI_RichText CreateInstance()
		{
			return (UI_RichText)UIPackage.CreateObject("InGame", "RichText");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_title = (GRichTextField)GetChildAt(0);
		}
	}
}
