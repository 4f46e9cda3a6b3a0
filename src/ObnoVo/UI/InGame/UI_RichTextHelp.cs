/*
 * Binds the InGame package's RichTextHelp label to its one rich text child. It matches RichText
 * except for the package item it creates and its URL.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_RichTextHelp : GLabel
	{
		public GRichTextField m_title;
		public const string URL = "ui://0xrxw6g79fbecb";

		public UI_RichTextHelp()
		{
		}

		public static UI_RichTextHelp CreateInstance()
		{
			return (UI_RichTextHelp)UIPackage.CreateObject("InGame", "RichTextHelp");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_title = (GRichTextField)GetChildAt(0);
		}
	}
}
