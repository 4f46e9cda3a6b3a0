/*
 * Gives code typed access to the InGame package's TreeLine component: CreateInstance has UIPackage
 * build it, and ConstructFromXML, after the base build, caches one controller and two images by
 * index.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_TreeLine : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_Arraw;
		public FairyGUI.GImage m_n17;
		public FairyGUI.GImage m_n24;
		public const string URL = "ui://0xrxw6g7cfyni8";

		public static UI_TreeLine CreateInstance()
		{
			return (UI_TreeLine)FairyGUI.UIPackage.CreateObject("InGame", "TreeLine");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_Arraw = GetControllerAt(0);
			m_n17 = (FairyGUI.GImage)GetChildAt(0);
			m_n24 = (FairyGUI.GImage)GetChildAt(1);
		}
	}
}
