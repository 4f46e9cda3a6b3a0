/*
 * Binds the "WindowStorage" component of the "InGame" package to typed fields. CreateInstance
 * creates it. ConstructFromXML runs the GComponent build, then assigns 33 children by index, with
 * no controllers or transitions. Six UI_FiveForceFlag and UI_Checkbox children alternate at
 * indexes 9 to 20, followed by the m_n63 group at 21. Five checkboxes, m_nq1 to m_nq4 and then
 * m_nq0, sit at 26 to 30.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowStorage : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_n25;
        public GImage m_n36;
        /// <summary>
        /// A UI_SliderHRange at child 3, a different type from the UI_SliderH used by the settings
        /// window.
        /// </summary>
        public UI_SliderHRange m_rate;
        public UI_GongNameLableBak m_n33;
        public GTextField m_n34;
        public GTextField m_n35;
        public GImage m_n62;
        public UI_GongNameLableBak m_n61;
        public UI_FiveForceFlag m_n42;
        public UI_Checkbox m_n43;
        public UI_FiveForceFlag m_n45;
        public UI_Checkbox m_n46;
        public UI_FiveForceFlag m_n48;
        public UI_Checkbox m_n49;
        public UI_FiveForceFlag m_n51;
        public UI_Checkbox m_n52;
        public UI_FiveForceFlag m_n54;
        public UI_Checkbox m_n55;
        public UI_FiveForceFlag m_n57;
        public UI_Checkbox m_n58;
        public GGroup m_n63;
        public GList m_Level;
        public GTextField m_n65;
        public GImage m_n74;
        public UI_GongNameLableBak m_n75;
        public UI_Checkbox m_nq1;
        public UI_Checkbox m_nq2;
        public UI_Checkbox m_nq3;
        public UI_Checkbox m_nq4;
        public UI_Checkbox m_nq0;
        public GGroup m_n94;
        public GGroup m_n95;
        public const string URL = "ui://0xrxw6g7s29t2x";

        public UI_WindowStorage()
        {
        }

        public static UI_WindowStorage CreateInstance()
        {
            return (UI_WindowStorage)UIPackage.CreateObject("InGame", "WindowStorage");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);
            m_frame = (UI_WindowFrame)GetChildAt(0);
            m_n25 = (GList)GetChildAt(1);
            m_n36 = (GImage)GetChildAt(2);
            m_rate = (UI_SliderHRange)GetChildAt(3);
            m_n33 = (UI_GongNameLableBak)GetChildAt(4);
            m_n34 = (GTextField)GetChildAt(5);
            m_n35 = (GTextField)GetChildAt(6);
            m_n62 = (GImage)GetChildAt(7);
            m_n61 = (UI_GongNameLableBak)GetChildAt(8);
            // Flags and checkboxes alternate from m_n42 at 9 to m_n58 at 20, so adding one element
            // in that run shifts every later index.
            m_n42 = (UI_FiveForceFlag)GetChildAt(9);
            m_n43 = (UI_Checkbox)GetChildAt(10);
            m_n45 = (UI_FiveForceFlag)GetChildAt(11);
            m_n46 = (UI_Checkbox)GetChildAt(12);
            m_n48 = (UI_FiveForceFlag)GetChildAt(13);
            m_n49 = (UI_Checkbox)GetChildAt(14);
            m_n51 = (UI_FiveForceFlag)GetChildAt(15);
            m_n52 = (UI_Checkbox)GetChildAt(16);
            m_n54 = (UI_FiveForceFlag)GetChildAt(17);
            m_n55 = (UI_Checkbox)GetChildAt(18);
            m_n57 = (UI_FiveForceFlag)GetChildAt(19);
            m_n58 = (UI_Checkbox)GetChildAt(20);
            m_n63 = (GGroup)GetChildAt(21);
            m_Level = (GList)GetChildAt(22);
            m_n65 = (GTextField)GetChildAt(23);
            m_n74 = (GImage)GetChildAt(24);
            m_n75 = (UI_GongNameLableBak)GetChildAt(25);
            m_nq1 = (UI_Checkbox)GetChildAt(26);
            m_nq2 = (UI_Checkbox)GetChildAt(27);
            m_nq3 = (UI_Checkbox)GetChildAt(28);
            m_nq4 = (UI_Checkbox)GetChildAt(29);
            // m_nq0 is read after m_nq4, at index 30. Its suffix does not follow child order.
            m_nq0 = (UI_Checkbox)GetChildAt(30);
            m_n94 = (GGroup)GetChildAt(31);
            // m_n95 at 32 is the last child read. A layout with fewer children makes GetChildAt
            // throw here.
            m_n95 = (GGroup)GetChildAt(32);
        }
    }
}
