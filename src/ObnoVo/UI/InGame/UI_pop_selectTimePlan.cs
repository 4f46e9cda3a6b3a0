/*
 * Binds the InGame package's pop_selectTimePlan component to its one list child at index 0,
 * fetched after base construction builds the component's children.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_pop_selectTimePlan : GComponent
	{
		public GList m_n27;
		public const string URL = "ui://0xrxw6g7hc2546";

		public UI_pop_selectTimePlan()
		{
		}

		public static UI_pop_selectTimePlan CreateInstance()
		{
			return (UI_pop_selectTimePlan)UIPackage.CreateObject("InGame", "pop_selectTimePlan");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n27 = (GList)GetChildAt(0);
		}
	}
}
