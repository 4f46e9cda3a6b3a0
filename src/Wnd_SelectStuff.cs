/*
 * Shows a popup menu of material definitions that the warehouse finds for the target ThingDef,
 * headed by a fixed "any" entry. The virtual list renders row 0 as that entry, and row i as
 * SelectDefs[i-1] with its cost count. Clicking a row passes null for "any", or the chosen
 * definition, to CallBack and closes the popup.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_SelectStuff : Window
{
    private UI_SelectStuffPopupMenu UIInfo;
    private Action<ThingDef> CallBack;
    private ThingDef thingDef;
    /// <summary>
    /// Candidate materials, offset by one in the list because row 0 is the "any" entry.
    /// </summary>
    private List<ThingDef> SelectDefs = new List<ThingDef>();
    public static Wnd_SelectStuff Instance
    {
        get { return UILogicMgr.GetWindow<Wnd_SelectStuff>(); }
    }

    protected override void OnInit()
    {
        this.UIInfo = UI_SelectStuffPopupMenu.CreateInstance();
        this.contentPane = this.UIInfo;

        this.UIInfo.m_list.onClickItem.Add(this.__clickSelectItem);
        this.UIInfo.m_list.itemRenderer = RenderSelectListItem;
        this.UIInfo.m_list.numItems = 0;
    }

    public void Select(ThingDef def, Action<ThingDef> cb)
    {
        this.CallBack = cb;
        this.thingDef = def;
        this.ShowOrUpdate();
    }

    /// <summary>
    /// Row 0 is the "any" entry. Row i shows SelectDefs[i-1] with an icon, a tint, a description
    /// tooltip and a cost suffix.
    /// </summary>
    private void RenderSelectListItem(int index, GObject obj)
    {
        var item = (UI_SelectStuffPopupMenu_item)obj;

        if (index == 0)
        {
            item.icon = "res/Sprs/ui/icon_anything";
            item.title = "任 意";
        }
        else
        {
            var def = SelectDefs[index - 1];
             item.icon = def.GetTexPath(-1);
            item.m_icon.color = def.Color;
            // The count comes from the target's own CostStuffCount. When both Item and Building
            // are set, the Building branch runs last and its title is the one kept.
            if (this.thingDef.Item != null)
            {
                item.title = def.ThingName + "×" + def.Item.BeMaterial.GetCostCount(this.thingDef.Item.BeMade.CostStuffCount);
            }
            if (this.thingDef.Building != null)
            {
                item.title = def.ThingName + "×" + def.Item.BeMaterial.GetCostCount(this.thingDef.Building.BeMade.CostStuffCount);
            }
            item.tooltips = def.Desc;
        }
        
    }

    /// <summary>
    /// The clicked row's index decides the result: 0 sends null, and any other index sends
    /// SelectDefs[index-1].
    /// </summary>
    private void __clickSelectItem(EventContext context)
    {
        var btn = (GButton)context.data;
        var index = this.UIInfo.m_list.GetChildIndex(btn);

        if (index == 0)
        {
            this.CallBack(null);
            this.Hide();
            return;
        }

        var def = SelectDefs[index - 1];
        this.CallBack(def);
        this.Hide();
    }

    protected override void OnShowUpdate(object[] objs)
    {
        // If no materials are found, only the "any" row is shown.
        this.SelectDefs = WorldMgr.Instance.curWorld.Warehouse.FindMadeItemDefByThingDef(this.thingDef);
        if (this.SelectDefs != null)
        {
            this.UIInfo.m_list.numItems = this.SelectDefs.Count + 1;
        }
        else
        {
            this.UIInfo.m_list.numItems = 1;
        }
        GRoot.inst.ShowPopup(this.contentPane);
    }

    protected override void OnHide()
    {
        GRoot.inst.HidePopup(this.contentPane);
        base.OnHide();
    }

    private void UpdateData()
    {
        
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
