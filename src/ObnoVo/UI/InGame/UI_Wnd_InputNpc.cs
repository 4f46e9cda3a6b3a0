/*
 * Binds the InGame Wnd_InputNpc component to typed fields. CreateInstance creates it through
 * UIPackage. After the base class has built it from XML, ConstructFromXML caches two controllers,
 * sex and Mode, and twelve children, among them the frame, the ok button, two checkboxes and the F
 * and L input fields.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_Wnd_InputNpc : GComponent
	{
		public Controller m_sex;
		public Controller m_Mode;
		public UI_WindowFrame m_frame;
		public UI_WndBnt m_ok;
		public GImage m_n102;
		public UI_Checkbox m_n99;
		public UI_Checkbox m_n100;
		public GGroup m_n104;
		public UI_InputTextField m_F;
		public UI_InputTextField m_L;
		public GGroup m_n105;
		public GImage m_n108;
		public GTextField m_n107;
		public GGroup m_n109;
		public const string URL = "ui://0xrxw6g7k3194w";

		public static UI_Wnd_InputNpc CreateInstance()
		{
			return (UI_Wnd_InputNpc)UIPackage.CreateObject("InGame", "Wnd_InputNpc");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			// This call must come first so that the children and controllers read below exist.
			base.ConstructFromXML(xml);

			m_sex = GetControllerAt(0);
			m_Mode = GetControllerAt(1);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			m_ok = (UI_WndBnt)GetChildAt(1);
			m_n102 = (GImage)GetChildAt(2);
			m_n99 = (UI_Checkbox)GetChildAt(3);
			m_n100 = (UI_Checkbox)GetChildAt(4);
			m_n104 = (GGroup)GetChildAt(5);
			m_F = (UI_InputTextField)GetChildAt(6);
			m_L = (UI_InputTextField)GetChildAt(7);
			m_n105 = (GGroup)GetChildAt(8);
			m_n108 = (GImage)GetChildAt(9);
			m_n107 = (GTextField)GetChildAt(10);
			m_n109 = (GGroup)GetChildAt(11);
		}
	}
}
