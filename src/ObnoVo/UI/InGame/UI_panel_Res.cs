/*
 * Binds the InGame package's panel_Res component to its one child, a list at index 0, once the
 * base class has built the component.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_panel_Res : GComponent
	{
		public GList m_n76;
		public const string URL = "ui://0xrxw6g7j9ml97";

		public UI_panel_Res()
		{
		}

		public static UI_panel_Res CreateInstance()
		{
			return (UI_panel_Res)UIPackage.CreateObject("InGame", "panel_Res");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n76 = (GList)GetChildAt(0);
		}
	}
}
