/*
 * Wraps the InGame WindowBuildingProduce label; ConstructFromXML lets the base GLabel build it,
 * then caches children 0 to 4: a UI_WindowFrame, two images and two lists.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowBuildingProduce : FairyGUI.GLabel
	{
		public UI_WindowFrame m_frame;
		public FairyGUI.GImage m_n17;
		public FairyGUI.GList m_SelectList;
		public FairyGUI.GImage m_n19;
		public FairyGUI.GList m_Plist;
		public const string URL = "ui://0xrxw6g7hdhl1o";

		public static UI_WindowBuildingProduce CreateInstance()
		{
			return (UI_WindowBuildingProduce)FairyGUI.UIPackage.CreateObject("InGame", "WindowBuildingProduce");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			// Each index must match the child order of the package item, or the cast at that index
			// fails.
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n17 = (FairyGUI.GImage)GetChildAt(1);
			m_SelectList = (FairyGUI.GList)GetChildAt(2);
			m_n19 = (FairyGUI.GImage)GetChildAt(3);
			m_Plist = (FairyGUI.GList)GetChildAt(4);
		}
	}
}
