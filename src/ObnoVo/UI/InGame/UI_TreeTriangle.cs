/*
 * Wraps the InGame TreeTriangle button; ConstructFromXML lets the base GButton build its parts
 * first, then caches controller 0 and child 0, which must be a GLoader or the cast throws.
 */
namespace ObnoVo.UI.InGame
{
	public class UI_TreeTriangle : FairyGUI.GButton
	{
		public FairyGUI.Controller m_button;
		public FairyGUI.GLoader m_icon;
		public const string URL = "ui://0xrxw6g7j9ml9f";

		public static UI_TreeTriangle CreateInstance()
		{
			return (UI_TreeTriangle)FairyGUI.UIPackage.CreateObject("InGame", "TreeTriangle");
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			m_button = GetControllerAt(0);
			m_icon = (FairyGUI.GLoader)GetChildAt(0);
		}
	}
}
