/*
 * Wraps the InGame WindowBug component: after the base build, ConstructFromXML stores controller 0
 * and children 0 to 10, including two GTextInput fields and a UI_InputTextArea, in typed fields.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowBug : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_Mode;
		public UI_WindowFrame m_frame;
		public UI_InputTextArea m_n97;
		public UI_WndBnt m_n99;
		public UI_Checkbox m_n100;
		public FairyGUI.GImage m_n103;
		public FairyGUI.GTextField m_n104;
		public FairyGUI.GGroup m_n105;
		public FairyGUI.GImage m_n107;
		public FairyGUI.GTextInput m_n98;
		public FairyGUI.GImage m_n110;
		public FairyGUI.GTextInput m_nLIanxi;
		public const string URL = "ui://0xrxw6g7pee8hb";

		public static UI_WindowBug CreateInstance()
		{
			return (UI_WindowBug)FairyGUI.UIPackage.CreateObject("InGame", "WindowBug");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_Mode = GetControllerAt(0);
			m_frame = (UI_WindowFrame)GetChildAt(0);
			// Project types such as UI_InputTextArea, UI_WndBnt and UI_Checkbox cast only if those
			// children were created as these classes; otherwise InvalidCastException is thrown.
			m_n97 = (UI_InputTextArea)GetChildAt(1);
			m_n99 = (UI_WndBnt)GetChildAt(2);
			m_n100 = (UI_Checkbox)GetChildAt(3);
			m_n103 = (FairyGUI.GImage)GetChildAt(4);
			m_n104 = (FairyGUI.GTextField)GetChildAt(5);
			m_n105 = (FairyGUI.GGroup)GetChildAt(6);
			m_n107 = (FairyGUI.GImage)GetChildAt(7);
			m_n98 = (FairyGUI.GTextInput)GetChildAt(8);
			m_n110 = (FairyGUI.GImage)GetChildAt(9);
			// Index 10 is the last read, so at least eleven children must exist.
			m_nLIanxi = (FairyGUI.GTextInput)GetChildAt(10);
		}
	}
}
