/*
 * Wraps the InGame WindowGM label, caching controller 0 and children 0 to 4 after the base build.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowGM : FairyGUI.GLabel
	{
		public FairyGUI.Controller m_Mode;
		public UI_WindowFrame m_frame;
		public FairyGUI.GList m_n53;
		public FairyGUI.GList m_n54;
		public FairyGUI.GImage m_n58;
		public FairyGUI.GTextInput m_n55;
		public const string URL = "ui://0xrxw6g77a6u3p";

		public static UI_WindowGM CreateInstance()
		{
			return (UI_WindowGM)FairyGUI.UIPackage.CreateObject("InGame", "WindowGM");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_Mode = GetControllerAt(0);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			// m_n53 and m_n54 share the GList type, so their order is fixed only by the layout,
			// not checked by the casts.
			m_n53 = (FairyGUI.GList)GetChildAt(1);
			m_n54 = (FairyGUI.GList)GetChildAt(2);
			m_n58 = (FairyGUI.GImage)GetChildAt(3);
			m_n55 = (FairyGUI.GTextInput)GetChildAt(4);
		}
	}
}
