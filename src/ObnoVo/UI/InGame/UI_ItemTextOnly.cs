/*
 * FairyGUI label class for the InGame package's ItemTextOnly component. CreateInstance builds it
 * from the package, and ConstructFromXML binds its first child as the title text field.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_ItemTextOnly : GLabel
    {
        public GTextField m_title;

        public const string URL = "ui://0xrxw6g7y0b49p";

        public UI_ItemTextOnly()
        {
        }

        public static UI_ItemTextOnly CreateInstance()
        {
            // The cast succeeds only if the package creates this class for the ItemTextOnly
            // component.
            return (UI_ItemTextOnly)UIPackage.CreateObject("InGame", "ItemTextOnly");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_title = (GTextField)GetChildAt(0);
        }
    }
}
