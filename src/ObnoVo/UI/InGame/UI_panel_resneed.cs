/*
 * Binds the InGame package's panel_resneed component to its single child, a list at index 0, read
 * once the base class has built the children.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_panel_resneed : GComponent
	{
		public GList m_n77;
		public const string URL = "ui://0xrxw6g7j9ml9a";

		public UI_panel_resneed()
		{
		}

		public static UI_panel_resneed CreateInstance()
		{
			return (UI_panel_resneed)UIPackage.CreateObject("InGame", "panel_resneed");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n77 = (GList)GetChildAt(0);
		}
	}
}
