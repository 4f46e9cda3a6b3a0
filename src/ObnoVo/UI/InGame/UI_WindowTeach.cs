/*
 * Binds the InGame WindowTeach label to typed fields. CreateInstance creates the component through
 * UIPackage. During that build, ConstructFromXML lets the base class read the package XML, then
 * caches one controller, thirty-one children and one transition by index. The four groups Move,
 * Mouse, Normal and Speed sit at child indices 9, 19, 22 and 30.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
	public class UI_WindowTeach : GLabel
	{
		public Controller m_Mode;
		public GImage m_n94;
		public GImage m_n95;
		public GImage m_n96;
		public UI_Bntkey m_n97;
		public UI_Bntkey m_n98;
		public UI_Bntkey m_n99;
		public UI_Bntkey m_n100;
		public GImage m_n102;
		public GTextField m_n103;
		public GGroup m_Move;
		public GImage m_n105;
		public GImage m_n106;
		public GImage m_n107;
		public GImage m_n108;
		public GTextField m_n109;
		public GTextField m_n110;
		public GTextField m_n111;
		public UI_Bntkey m_n113;
		public GTextField m_n114;
		public GGroup m_Mouse;
		public GLoader m_icon;
		public GTextField m_title;
		public GGroup m_Normal;
		public UI_WndBnt m_n93;
		public UI_Bntkey m_n120;
		public UI_Bntkey m_n121;
		public UI_Bntkey m_n122;
		public GTextField m_n124;
		public GTextField m_n125;
		public GTextField m_n127;
		public GGroup m_Speed;
		public const string URL = "ui://0xrxw6g7h1t8c1";
		public Transition m_t0;

		public static UI_WindowTeach CreateInstance()
		{
			// The cast succeeds only if the object UIPackage creates for WindowTeach is this
			// class; otherwise it throws InvalidCastException.
			return (UI_WindowTeach)UIPackage.CreateObject("InGame", "WindowTeach");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			// This call must come first, because the children and controllers looked up below
			// exist only after the base class has built them from the XML.
			base.ConstructFromXML(xml);

			// Controllers have their own index list, so controller 0 is unrelated to child 0.
			m_Mode = GetControllerAt(0);
			m_n94 = (GImage)GetChildAt(0);
			m_n95 = (GImage)GetChildAt(1);
			m_n96 = (GImage)GetChildAt(2);
			m_n97 = (UI_Bntkey)GetChildAt(3);
			m_n98 = (UI_Bntkey)GetChildAt(4);
			m_n99 = (UI_Bntkey)GetChildAt(5);
			m_n100 = (UI_Bntkey)GetChildAt(6);
			m_n102 = (GImage)GetChildAt(7);
			m_n103 = (GTextField)GetChildAt(8);
			m_Move = (GGroup)GetChildAt(9);
			m_n105 = (GImage)GetChildAt(10);
			m_n106 = (GImage)GetChildAt(11);
			m_n107 = (GImage)GetChildAt(12);
			m_n108 = (GImage)GetChildAt(13);
			m_n109 = (GTextField)GetChildAt(14);
			m_n110 = (GTextField)GetChildAt(15);
			m_n111 = (GTextField)GetChildAt(16);
			m_n113 = (UI_Bntkey)GetChildAt(17);
			m_n114 = (GTextField)GetChildAt(18);
			m_Mouse = (GGroup)GetChildAt(19);
			m_icon = (GLoader)GetChildAt(20);
			m_title = (GTextField)GetChildAt(21);
			m_Normal = (GGroup)GetChildAt(22);
			m_n93 = (UI_WndBnt)GetChildAt(23);
			m_n120 = (UI_Bntkey)GetChildAt(24);
			m_n121 = (UI_Bntkey)GetChildAt(25);
			m_n122 = (UI_Bntkey)GetChildAt(26);
			m_n124 = (GTextField)GetChildAt(27);
			m_n125 = (GTextField)GetChildAt(28);
			m_n127 = (GTextField)GetChildAt(29);
			m_Speed = (GGroup)GetChildAt(30);
			m_t0 = GetTransitionAt(0);
		}
	}
}
