/*
 * Binds the InGame package's ProgressBar to its two images. GProgressBar itself resizes the child
 * named bar to show the current value.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_ProgressBar : GProgressBar
	{
		public GImage m_n1;
		public GImage m_bar;
		public const string URL = "ui://0xrxw6g7hdhl1h";

		public UI_ProgressBar()
		{
		}

		public static UI_ProgressBar CreateInstance()
		{
			return (UI_ProgressBar)UIPackage.CreateObject("InGame", "ProgressBar");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n1 = (GImage)GetChildAt(0);
			m_bar = (GImage)GetChildAt(1);
		}
	}
}
