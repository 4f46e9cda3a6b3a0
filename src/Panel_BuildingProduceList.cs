/*
 * Shows the production queue of one building's ProduceMachine as a FairyGUI list, one row per
 * queue entry. Each frame, OnUpdate sets the row count from the queue of the building given to
 * SetBuilding and renders row 0 again. Row buttons act on the queue by row index: remove, move up,
 * loop through a popup menu, and right-click to pick a material. Hovering a row whose entry has a
 * maker draws a link line between that npc and the building.
 */
using DG.Tweening;
using FairyGUI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Panel_BuildingProduceList : Panel_Base
{
    GList m_list;
    public Panel_BuildingProduceList(GList list)
    {
        m_list = list;
        m_list.itemRenderer = RenderShowListItem;
        // Each menu item carries its loop count in data2 (10, 50, -1 or 0). MenuItemCallback
        // passes that value unchanged to ProduceMachine.LoopTask for the row saved in
        // OnLoopTaskIndex.
        GButton menu = LoopMenu.AddItem("循环十次", MenuItemCallback);
        menu.data2 = 10;
        menu = LoopMenu.AddItem("循环五十次", MenuItemCallback);
        menu.data2 = 50;
        menu = LoopMenu.AddItem("无限循环", MenuItemCallback);
        menu.data2 = -1;
        menu = LoopMenu.AddItem("取消循环", MenuItemCallback);
        menu.data2 = 0;
    }
    void RenderShowListItem(int index, GObject obj)
    {
        UI_Bnt_ProduceItem item = (UI_Bnt_ProduceItem)obj;
        var data = Building.ProduceMachine.m_lisProduceList[index];
        item.icon = data.thingDef.GetTexPath();
        item.m_icon.color = data.thingDef.Color;
        item.title = data.name;
        item.m_Element.visible = false;
        // A count of 1 shows nothing, while a count of 3 shows "X3".
        if (data.Count > 1)
            item.m_count.text = "X" + data.Count;
        else
            item.m_count.text = string.Empty;
        // The first row gets no move-up button because it is already at the top.
        if (index >= 1)
            item.m_Up.visible = true;
        else
            item.m_Up.visible = false;
        item.m_Loop.selected = data.Loop != 0;

        if (data.Loop != 0)
        {
            item.m_Loop.m_counttxt.text = data.Loop.ToString();
        }
        else
        {
            item.m_Loop.m_counttxt.text = " ";
        }
        item.m_loading.fillAmount = data.progress;
        item.m_Del.SetSelectedPage("Yes");
        // Removing the handler before adding it keeps one handler per click event, even when the
        // same row is rendered again, as row 0 is every frame.
        item.m_Element.onClick.Remove(RemoveTask);
        item.m_Element.onClick.Add(RemoveTask);

        item.m_Loop.onClick.Add(LoopTask);
        item.m_Up.onClick.Add(UpTask);

        string tip = string.Format("{0}\n{1}", data.thingDef.ThingName, data.thingDef.Desc);
        // Material choice appears only when the building's definition allows it. An entry with no
        // material shows the generic "anything" icon.
        if (Building.def.Building.SelectProduceStuff > 0)
        {
            if (data.StuffDef != null)
            {
                item.m_Stuff.icon = data.StuffDef.GetTexPath();
                item.m_Stuff.m_icon.color = data.StuffDef.Color;
            }
            else
            {
                item.m_Stuff.icon = "res/Sprs/ui/icon_anything";
            }
            item.m_SelectStuff.SetSelectedPage("Yes");

            item.onRightClick.Remove(ChangeStuff);
            item.onRightClick.Add(ChangeStuff);
        }
        else
        {
            item.m_SelectStuff.SetSelectedPage("No");
            item.onRightClick.Remove(ChangeStuff);
        }
        // For an entry with a maker, data holds the maker's ID and data2 the building's ID. The
        // hover handlers read these to draw the link.
        if (data.Maker > 0)
        {
            tip += string.Format("\n\n{0}指定", ThingMgr.Instance.FindThingByID(data.Maker).GetName());
            item.data = data.Maker;
            item.data2 = Building.ID;
            item.onRollOver.Add(OnProduceBntTouchBegin);
            item.onRollOut.Add(OnProduceBntTouchEnd);
        }
        else
        {
            item.data = 0;
            item.data2 = 0;
            item.onRollOver.Remove(OnProduceBntTouchBegin);
            item.onRollOut.Remove(OnProduceBntTouchEnd);
        }
        item.tooltips = tip;
    }
    /// <summary>
    /// Row index saved when the loop menu opens, because the menu callback receives only the
    /// clicked menu item.
    /// </summary>
    int OnLoopTaskIndex = 0;
    PopupMenu LoopMenu = new PopupMenu();
    void LoopTask(EventContext context)
    {
        GButton button = context.sender as GButton;
        // The row is found from the position of the clicked button's parent in the list, which the
        // renderer fills in queue order.
        int index = m_list.GetChildIndex(button.parent);
        OnLoopTaskIndex = index;
        LoopMenu.Show();
    }
    void UpTask(EventContext context)
    {
        GButton button = context.sender as GButton;
        int index = m_list.GetChildIndex(button.parent);
        Building.ProduceMachine.UpTask(index);
    }
    void MenuItemCallback(EventContext context)
    {
        GButton button = context.data as GButton;
        if (button == null)
            return;
        if (Building == null)
            return;
        if (Building.ProduceMachine == null)
            return;
        Building.ProduceMachine.LoopTask(OnLoopTaskIndex, (int)button.data2);
    }
    void OnProduceBntTouchBegin(EventContext context)
    {
        GObject button = context.sender as GObject;
        int npckey = (int)button.data;
        int bldkey = (int)button.data2;
        var npc = ThingMgr.Instance.FindThingByID(npckey) as Npc;
        // Line channel 998 is also passed to SetLine by OnProduceBntTouchEnd and RemoveTask.
        MapRender.Instance.LineView.SetLineBegin(998, npc);
        MapRender.Instance.LineView.LinkTarget(ThingMgr.Instance.FindThingByID(bldkey), 998);
    }
    void OnProduceBntTouchEnd(EventContext context)
    {
        GObject button = context.sender as GObject;
        int npckey = (int)button.data;
        MapRender.Instance.LineView.SetLine(998);
    }
    void RemoveTask(EventContext context)
    {
        GButton button = context.sender as GButton;
        int index = m_list.GetChildIndex(button.parent);
        Building.ProduceMachine.RemoveTask(index, true);
        // The removal is also recorded as a replay command with the building ID and the same
        // index.
        ReplayMgr.Instance.RecordCMD(new ReplayCommandBuildingProduce(Building.ID, index, true));
        MapRender.Instance.LineView.SetLine(998);
    }
    void ChangeStuff(EventContext context)
    {
        UI_Bnt_ProduceItem button = context.sender as UI_Bnt_ProduceItem;
        int index = m_list.GetChildIndex(button);
        BuildingProduce.BuildingProduceData produce = Building.ProduceMachine.m_lisProduceList[index];

        // The material can change only while progress is zero and getting is false.
        if (produce.progress == 0 && !produce.getting)
        {
            Wnd_SelectStuff.Instance.Select(produce.thingDef, delegate (ThingDef def)
            {
                // Picking the material already set does nothing. Any other choice, including null
                // for any material, updates the row and the entry and then calls UpdateTaskBeg.
                if (def == produce.StuffDef)
                {
                    return;
                }
                if (def != null)
                {
                    button.m_Stuff.icon = def.GetTexPath(-1);
                    button.m_Stuff.m_icon.color = def.Color;
                    produce.StuffDef = def;
                }
                else
                {
                    produce.StuffDef = null;
                    button.m_Stuff.icon = "res/Sprs/ui/icon_anything";
                }
                Building.ProduceMachine.UpdateTaskBeg(produce);
            });
        }
        else
        {
            Wnd_Message.Show("正在进行中，不能修改原材料。");
        }

    }
    BuildingThing Building;
    public void SetBuilding(BuildingThing bd)
    {
        Building = bd;
    }

    public override void OnShow(object[] objs = null)
    {

    }
    public override void OnHide()
    {

    }
    public override void OnUpdate(float dt)
    {
        if (Building != null)
        {
            // The row count follows the queue length each frame and is zero when no building is
            // set.
            m_list.numItems = Building.ProduceMachine.m_lisProduceList.Count;
        }
        else
        {
            m_list.numItems = 0;
        }
        if (m_list.numItems > 0)
        {
            // The column gap shrinks as rows are added. Mathf.Lerp clamps its factor, so 1 row
            // gives 4, 10 rows give -12, and 20 or more give -30.
            m_list.columnGap = (int)Mathf.Lerp(6, -30, m_list.numItems / 20f);
            // Row 0 is rendered again every frame so its progress fill and other fields keep up
            // with the head of the queue.
            m_list.itemRenderer(0, m_list.GetChildAt(0));
        }
    }
}
