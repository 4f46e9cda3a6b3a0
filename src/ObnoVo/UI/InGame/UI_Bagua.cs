/*
 * Wraps the InGame package's Bagua button. ConstructFromXML binds two controllers, five children
 * and two transitions by position once the base has built them.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
	public class UI_Bagua : GButton
	{
		public Controller m_Fs;
		public Controller m_button;
		public GImage m_n96;
		public GTextField m_n97;
		public GGroup m_n98;
		public GImage m_n94;
		public GImage m_n93;
		public Transition m_t0;
		public Transition m_t1;
		public const string URL = "ui://0xrxw6g7gtsug4";

		public static UI_Bagua CreateInstance()
		{
			return (UI_Bagua)UIPackage.CreateObject("InGame","Bagua");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_Fs = GetControllerAt(0);
			m_button = GetControllerAt(1);
			m_n96 = (GImage)GetChildAt(0);
			m_n97 = (GTextField)GetChildAt(1);
			m_n98 = (GGroup)GetChildAt(2);
			m_n94 = (GImage)GetChildAt(3);
			m_n93 = (GImage)GetChildAt(4);
			// Transitions have their own index list, so these indices count from zero apart from
			// the child indices above.
			m_t0 = GetTransitionAt(0);
			m_t1 = GetTransitionAt(1);
		}
	}
}
