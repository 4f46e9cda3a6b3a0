/*
 * Shows the school's 24-slot time plan in list m_n25, lets the player change a slot's kind through
 * a shared popup, and writes every slot back when the panel hides. The plan array and the list are
 * offset by one. Slot i is labelled i+1 and maps to plan index (i+1) % 24, so slot 23 (label 24)
 * holds index 0. OnShow, OnHide and the popup handlers all rely on that mapping. OnUpdate moves
 * two progress bars to the current hour.
 */
using FairyGUI;
using ObnoVo.UI.InGame;
using ObnoVo;
public class Panel_TimePlan : Panel_Base
{
    UI_Panel_TimePlan Panel;
    UI_pop_selectTimePlan SelectPop;
    public Panel_TimePlan(UI_Panel_TimePlan p) : base()
    {
        Panel = p;
    }
    public override void OnShow(object[] objs = null)
    {
        g_emTimePlanning[] Planning = SchoolMgr.Instance.TimePlanning;
        Panel.m_n25.onClickItem.Add(OnClickLable);
        // Shifts by one with wraparound: i=0 reads Planning[1], and i=23 gives day 24, which wraps
        // to Planning[0].
        for (int i = 0; i < 24; i++)
        {
            int day = i + 1;
            if (day == 24) day = 0;
            g_emTimePlanning kind = Planning[day];
            UI_TimePlanLable tpl = Panel.m_n25.GetChildAt(i) as UI_TimePlanLable;
            // The slot's Kind controller page is the enum value itself, so OnHide can cast it
            // straight back.
            tpl.m_Kind.selectedIndex = (int)kind;
            tpl.m_n112.text = (i + 1).ToString();
        }
    }
    void OnClickLable(EventContext context)
    {
        UI_TimePlanLable tpl = (UI_TimePlanLable)context.data;
        int index = Panel.m_n25.GetChildIndex(tpl);
        // The popup is built once on first click and reused. Its four options get kinds 0 to 3 in
        // order, so the popup's selected index equals the enum value.
        if (SelectPop == null)
        {
            SelectPop = UI_pop_selectTimePlan.CreateInstance();
            for (int i = 0; i < 4; i++)
            {
                UI_TimePlanLable tp = SelectPop.m_n27.GetChildAt(i) as UI_TimePlanLable;
                tp.m_Kind.selectedIndex = i;
            }
            SelectPop.m_n27.onClickItem.Add(OnClickSelectLable);
        }
        g_emTimePlanning[] Planning = SchoolMgr.Instance.TimePlanning;
        // Stores which slot was clicked so OnClickSelectLable knows which slot to update once an
        // option is picked.
        SelectPop.data = index;
        SelectPop.m_n27.ClearSelection();
        // Preselects the slot's current kind so the popup opens showing the existing choice.
        SelectPop.m_n27.AddSelection(tpl.m_Kind.selectedIndex, false);
        GRoot.inst.ShowPopup(SelectPop);
    }
    private void OnClickSelectLable(EventContext context)
    {
        // Only the visible slot changes here; SchoolMgr is not updated until OnHide.
        UI_TimePlanLable LastSel = Panel.m_n25.GetChildAt((int)SelectPop.data) as UI_TimePlanLable;
        LastSel.m_Kind.selectedIndex = SelectPop.m_n27.selectedIndex;
        GRoot.inst.HidePopup();
    }
    public override void OnHide()
    {
        // Applies each slot through SetPlan and also builds a full array for the replay record,
        // using the same +1 wraparound mapping as OnShow.
        g_emTimePlanning[] Planning = new g_emTimePlanning[24];
        for (int i = 0; i < 24; i++)
        {
            UI_TimePlanLable tp = Panel.m_n25.GetChildAt(i) as UI_TimePlanLable;
            int day = i + 1;
            if (day == 24) day = 0;
            SchoolMgr.Instance.SetPlan(day, (g_emTimePlanning)tp.m_Kind.selectedIndex);
            Planning[day] = (g_emTimePlanning)tp.m_Kind.selectedIndex;
        }
        ReplayMgr.Instance.RecordCMD(new ReplayCommandSchoolPlan(Planning, SchoolMgr.Instance.FoodIndex, SchoolMgr.Instance.AutoCook));
    }

    public override void OnUpdate(float dt)
    {
        // Maps DayHour back one hour and wraps it into 0..24 to line up with the shifted slots.
        // For example, DayHour 0 gives -1, then 23, so the bars read 23/24*100 ≈ 95.8.
        float hour = World.Instance.DayHour - 1;
        if (hour < 0)
        {
            hour += 24;
        }
        Panel.m_n26.value = (hour / 24) * 100;
        Panel.m_n27.value = (hour / 24) * 100;
    }
}
