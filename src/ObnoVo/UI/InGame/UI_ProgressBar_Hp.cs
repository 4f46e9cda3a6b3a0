/*
 * Binds the InGame package's ProgressBar_Hp, the class of m_Hp in Panel_ThingInfo, to its two
 * images. GProgressBar sizes the bar child by the current value.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_ProgressBar_Hp : GProgressBar
	{
		public GImage m_n1;
		public GImage m_bar;
		public const string URL = "ui://0xrxw6g7gtsug5";

		public UI_ProgressBar_Hp()
		{
		}

		public static UI_ProgressBar_Hp CreateInstance()
		{
			return (UI_ProgressBar_Hp)UIPackage.CreateObject("InGame", "ProgressBar_Hp");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n1 = (GImage)GetChildAt(0);
			m_bar = (GImage)GetChildAt(1);
		}
	}
}
