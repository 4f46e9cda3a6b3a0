/*
 * Binds the InGame Wnd_Save component. CreateInstance creates it through UIPackage, and after the
 * base build ConstructFromXML caches the frame, an image, a list, a button and the input text
 * field by child index.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_Wnd_Save : GComponent
	{
		public UI_WindowFrame m_frame;
		public GImage m_n1;
		public GList m_n2;
		public UI_Button m_n3;
		public UI_InputTextField m_input;
		public const string URL = "ui://0xrxw6g7q8j7hx";

		public static UI_Wnd_Save CreateInstance()
		{
			return (UI_Wnd_Save)UIPackage.CreateObject("InGame", "Wnd_Save");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_n1 = (GImage)GetChildAt(1);
			m_n2 = (GList)GetChildAt(2);
			m_n3 = (UI_Button)GetChildAt(3);
			m_input = (UI_InputTextField)GetChildAt(4);
		}
	}
}
