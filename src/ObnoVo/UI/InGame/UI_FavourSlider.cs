/*
 * Binds the InGame package's FavourSlider, built on GSlider. ConstructFromXML runs the base setup,
 * then copies two controllers and eleven children into fields by index. Child 4 is a nested
 * UI_FavourSlider2 and two groups sit among the images, so each later slot depends on every
 * earlier one keeping its place.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_FavourSlider : GSlider
    {
        public Controller m_Small;
        public Controller m_Dir;
        public GImage m_n1;
        public GImage m_bar;
        public GImage m_grip;
        public GImage m_n10;
        public UI_FavourSlider2 m_Flag;
        public GImage m_n16;
        public GGroup m_n18;
        public GImage m_n24;
        public GGroup m_n25;
        public GTextField m_value;
        public GImage m_n27;

        public const string URL = "ui://0xrxw6g7jq2v2e";

        public UI_FavourSlider()
        {
        }

        public static UI_FavourSlider CreateInstance()
        {
            // This throws InvalidCastException if the built object is not a UI_FavourSlider.
            return (UI_FavourSlider)UIPackage.CreateObject("InGame", "FavourSlider");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The base GSlider setup creates all eleven children, so it must run before any
            // GetChildAt below.
            base.ConstructFromXML(xml);

            m_Small = GetControllerAt(0);
            m_Dir = GetControllerAt(1);
            m_n1 = (GImage)GetChildAt(0);
            m_bar = (GImage)GetChildAt(1);
            m_grip = (GImage)GetChildAt(2);
            m_n10 = (GImage)GetChildAt(3);
            // This succeeds only if FairyGUI built child 4 as a UI_FavourSlider2.
            m_Flag = (UI_FavourSlider2)GetChildAt(4);
            m_n16 = (GImage)GetChildAt(5);
            // Groups count as children, so they take slots 6 and 8 and push m_value to slot 9 and
            // m_n27 to slot 10.
            m_n18 = (GGroup)GetChildAt(6);
            m_n24 = (GImage)GetChildAt(7);
            m_n25 = (GGroup)GetChildAt(8);
            m_value = (GTextField)GetChildAt(9);
            m_n27 = (GImage)GetChildAt(10);
        }
    }
}
