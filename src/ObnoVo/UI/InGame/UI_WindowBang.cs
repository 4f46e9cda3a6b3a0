/*
 * Wraps the InGame WindowBang label: ConstructFromXML calls the base build, then takes controller
 * 0 and children 0 to 10 into typed fields, two of which are UI_FeatureItem_Paint.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowBang : FairyGUI.GLabel
	{
		public FairyGUI.Controller m_Page;
		public UI_WindowFrame m_frame;
		public FairyGUI.GImage m_n34;
		public FairyGUI.GList m_n53;
		public FairyGUI.GImage m_n65;
		public FairyGUI.GImage m_n42;
		public FairyGUI.GImage m_n43;
		public FairyGUI.GList m_n57;
		public FairyGUI.GImage m_n63;
		public UI_FeatureItem_Paint m_n58;
		public UI_FeatureItem_Paint m_n59;
		public FairyGUI.GList m_n60;
		public const string URL = "ui://0xrxw6g7puw9jv";

		public static UI_WindowBang CreateInstance()
		{
			return (UI_WindowBang)FairyGUI.UIPackage.CreateObject("InGame", "WindowBang");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			// Controllers have their own index list, apart from children.
			m_Page = GetControllerAt(0);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n34 = (FairyGUI.GImage)GetChildAt(1);
			m_n53 = (FairyGUI.GList)GetChildAt(2);
			m_n65 = (FairyGUI.GImage)GetChildAt(3);
			m_n42 = (FairyGUI.GImage)GetChildAt(4);
			m_n43 = (FairyGUI.GImage)GetChildAt(5);
			m_n57 = (FairyGUI.GList)GetChildAt(6);
			m_n63 = (FairyGUI.GImage)GetChildAt(7);
			// Casting to UI_FeatureItem_Paint works only if the child at index 8 was created as
			// that class; a plain component here throws InvalidCastException.
			m_n58 = (UI_FeatureItem_Paint)GetChildAt(8);
			m_n59 = (UI_FeatureItem_Paint)GetChildAt(9);
			m_n60 = (FairyGUI.GList)GetChildAt(10);
		}
	}
}
