/*
 * Binds the InGame package's skill tree button to typed fields. CreateInstance asks UIPackage to
 * build the component, and FairyGUI then calls ConstructFromXML. That method lets the base GButton
 * build every child first, then copies four controllers, fifteen children and one transition into
 * the fields by position. Until that call the fields stay null, so use an instance from
 * CreateInstance rather than the bare constructor.
 */
namespace ObnoVo.UI.InGame
{
    using FairyGUI;
    using FairyGUI.Utils;

    /// <summary>
    /// Generated from FairyGUI
    /// </summary>	
    public class UI_BntSkillTree : GButton
    {
        public Controller m_button;
        public Controller m_Mode;
        public Controller m_State;
        public Controller m_Level;
        public GImage m_n36;
        public GImage m_n35;
        public GImage m_n37;
        public GLoader m_icon;
        public GTextField m_title;
        public GImage m_n34;
        public GGroup m_n38;
        /// <summary>
        /// The eight UI_TreeLine fields fill child slots 7 to 14 in the order S0, S3, S1, S2, B0,
        /// B3, B1, B2, not in numeric order, so match each to its slot by index rather than by
        /// name.
        /// </summary>
        public UI_TreeLine m_S0;
        public UI_TreeLine m_S3;
        public UI_TreeLine m_S1;
        public UI_TreeLine m_S2;
        public UI_TreeLine m_B0;
        public UI_TreeLine m_B3;
        public UI_TreeLine m_B1;
        public UI_TreeLine m_B2;
        public Transition m_t0;

        public const string URL = "ui://0xrxw6g7cfyni4";

        public UI_BntSkillTree()
        {
        }

        public static UI_BntSkillTree CreateInstance()
        {
            // The cast throws InvalidCastException if the object FairyGUI builds for this package
            // item is not a UI_BntSkillTree.
            return (UI_BntSkillTree)UIPackage.CreateObject("InGame", "BntSkillTree");
        }

        public override void ConstructFromXML(XML xml)
        {
            // The base call must come first, because it creates the controllers, children and
            // transitions that the index lookups below read.
            base.ConstructFromXML(xml);

            // Controllers, children and transitions are numbered separately, so controller 0 and
            // child 0 are unrelated objects.
            m_button = GetControllerAt(0);
            m_Mode = GetControllerAt(1);
            m_State = GetControllerAt(2);
            m_Level = GetControllerAt(3);
            // Each cast throws InvalidCastException if the child at that index has another type,
            // and GetChildAt fails if the index is out of range, so reordering children in the
            // editor breaks construction.
            m_n36 = (GImage)GetChildAt(0);
            m_n35 = (GImage)GetChildAt(1);
            m_n37 = (GImage)GetChildAt(2);
            m_icon = (GLoader)GetChildAt(3);
            m_title = (GTextField)GetChildAt(4);
            m_n34 = (GImage)GetChildAt(5);
            m_n38 = (GGroup)GetChildAt(6);
            m_S0 = (UI_TreeLine)GetChildAt(7);
            m_S3 = (UI_TreeLine)GetChildAt(8);
            m_S1 = (UI_TreeLine)GetChildAt(9);
            m_S2 = (UI_TreeLine)GetChildAt(10);
            m_B0 = (UI_TreeLine)GetChildAt(11);
            m_B3 = (UI_TreeLine)GetChildAt(12);
            m_B1 = (UI_TreeLine)GetChildAt(13);
            m_B2 = (UI_TreeLine)GetChildAt(14);
            m_t0 = GetTransitionAt(0);
        }
    }
}
