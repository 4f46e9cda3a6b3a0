/*
 * Binds the InGame package's Panel_TimePlan component to typed fields: a text field, a list and
 * two UI_FavourSlider2 sliders, looked up by child position after the base class builds the
 * children.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Panel_TimePlan : GComponent
	{
		public GTextField m_n28;
		public GList m_n25;
		public UI_FavourSlider2 m_n26;
		public UI_FavourSlider2 m_n27;
		public const string URL = "ui://0xrxw6g7hc2547";

		public UI_Panel_TimePlan()
		{
		}

		public static UI_Panel_TimePlan CreateInstance()
		{
			return (UI_Panel_TimePlan)UIPackage.CreateObject("InGame", "Panel_TimePlan");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n28 = (GTextField)GetChildAt(0);
			m_n25 = (GList)GetChildAt(1);
			m_n26 = (UI_FavourSlider2)GetChildAt(2);
			m_n27 = (UI_FavourSlider2)GetChildAt(3);
		}
	}
}
