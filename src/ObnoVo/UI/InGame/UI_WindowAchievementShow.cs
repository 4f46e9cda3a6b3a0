/*
 * Wraps the InGame WindowAchievementShow component, caching six children (indexes 0 to 5) and one
 * transition in typed fields after the base build.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_WindowAchievementShow : FairyGUI.GComponent
	{
		public FairyGUI.GImage m_n76;
		public FairyGUI.GLoader m_n70;
		public FairyGUI.GImage m_n71;
		public FairyGUI.GImage m_n67;
		public FairyGUI.GTextField m_Title2;
		public FairyGUI.GTextField m_title;
		public FairyGUI.Transition m_ShowAni;
		public const string URL = "ui://0xrxw6g7g125hw";

		public static UI_WindowAchievementShow CreateInstance()
		{
			return (UI_WindowAchievementShow)FairyGUI.UIPackage.CreateObject("InGame", "WindowAchievementShow");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_n76 = (FairyGUI.GImage)GetChildAt(0);
			m_n70 = (FairyGUI.GLoader)GetChildAt(1);
			m_n71 = (FairyGUI.GImage)GetChildAt(2);
			m_n67 = (FairyGUI.GImage)GetChildAt(3);
			m_Title2 = (FairyGUI.GTextField)GetChildAt(4);
			m_title = (FairyGUI.GTextField)GetChildAt(5);
			// Transition 0 comes from the transition list, not the child list, so it does not use
			// up one of the six child slots.
			m_ShowAni = GetTransitionAt(0);
		}
	}
}
