/*
 * Binds the InGame package's panel_WorldMap component to its only child, a UI_map instance at
 * index 0, after the base build creates it.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_panel_WorldMap : GComponent
	{
		public UI_map m_n46;
		public const string URL = "ui://0xrxw6g7md4p4e";

		public UI_panel_WorldMap()
		{
		}

		public static UI_panel_WorldMap CreateInstance()
		{
			return (UI_panel_WorldMap)UIPackage.CreateObject("InGame", "panel_WorldMap");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_n46 = (UI_map)GetChildAt(0);
		}
	}
}
