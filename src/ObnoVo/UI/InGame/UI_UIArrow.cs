/*
 * Wraps the InGame UIArrow component and caches its first controller, its first child as an image,
 * and its first transition.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_UIArrow : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_Dir;
		public FairyGUI.GImage m_n88;
		public FairyGUI.Transition m_t0;
		public const string URL = "ui://0xrxw6g7h1t8c0";

		public static UI_UIArrow CreateInstance()
		{
			return (UI_UIArrow)FairyGUI.UIPackage.CreateObject("InGame", "UIArrow");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_Dir = GetControllerAt(0);
			m_n88 = (FairyGUI.GImage)GetChildAt(0);
			// Transitions are indexed apart from children and controllers, so this 0 is its own
			// slot.
			m_t0 = GetTransitionAt(0);
		}
	}
}
