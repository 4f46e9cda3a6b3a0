/*
 * Shows the produce menu of the building currently selected on the map, and lets the player queue
 * production from it. OnShowUpdate reads the current selection, hands it to the produce-list
 * panel, and rebuilds one pooled button per entry of the building's produce menu, in menu order.
 * Clicks on a button are mapped back to a menu entry through the button's index in the list. A
 * left click queues a task and records a replay command. A right click, offered only when the
 * building's def allows choosing stuff, lets the player pick the entry's material.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using Object = System.Object;

public class Wnd_BuildingProduce : Window
{
	public static Wnd_BuildingProduce Instance => UILogicMgr.GetWindow<Wnd_BuildingProduce>();

	private GList selectList;

	private BuildingThing Building;
    public UI_WindowBuildingProduce UIInfo;
    protected override void OnInit()
	{
        UIInfo = UI_WindowBuildingProduce.CreateInstance();
        contentPane = UIInfo;

		Center();
		closeButton = UIInfo.m_frame.m_n5;

		ProduceList = new Panel_BuildingProduceList(UIInfo.m_Plist);
        selectList = UIInfo.m_SelectList;

        selectList.onClickItem.Add(__clickSelectItem);
    }
	protected override void OnHide()
	{
		base.OnHide();
        ProduceList.OnHide();
    }

	private Panel_BuildingProduceList ProduceList;
    protected override void OnShowUpdate(params object[] objs)
    {
        // The building is read again on every show, so the window always follows the latest
        // selection. SetBuilding runs before the null check, so the panel also receives null when
        // nothing is selected.
        Building = UILogicMode_Select.Instance.CurSelectThing as BuildingThing;

        ProduceList.SetBuilding(Building);

        if (Building == null)
        {
            Hide();
            return;
        }
        UIInfo.m_frame.title = Building.GetName();

        UpdateSelectList();
        ProduceList.OnShow(null);
    }

    private void UpdateSelectList()
	{
		// Buttons come back from the pool with the handlers they had before. That is why the
		// right-click handler is removed before it is added, so it is never attached twice. It is
		// also removed on buttons reused for a building without stuff selection.
		selectList.RemoveChildrenToPool();

		foreach (var p in Building.ProduceMachine.m_lisProduceMenu)
		{
			var button = selectList.AddItemFromPool() as UI_Bnt_ProduceItem;
			button.icon = p.thingDef.GetTexPath();
			button.m_icon.color = p.thingDef.Color;
			button.title = p.name;
			button.m_Element.visible = false;

			// A count of 3 shows "X3". A count of 1 or less leaves the label empty.
			if (p.Count > 1)
			{
				button.m_count.text = "X" + p.Count;
			}
			else
			{
				button.m_count.text = string.Empty;
			}

			if (Building.def.Building.SelectProduceStuff > 0)
			{
				if (p.StuffDef != null)
				{
					button.m_Stuff.icon = p.StuffDef.GetTexPath();
					button.m_Stuff.m_icon.color = p.StuffDef.Color;
				}
				else
				{
					// No stuff chosen yet, so the entry shows the generic icon in white.
					button.m_Stuff.icon = "res/Sprs/ui/icon_anything";
                    button.m_Stuff.m_icon.color = UnityEngine.Color.white;
                }
				button.m_SelectStuff.SetSelectedPage("Yes");

				button.onRightClick.Remove(SelectStuff);
				button.onRightClick.Add(SelectStuff);
			}
			else
			{
				button.onRightClick.Remove(SelectStuff);
				button.m_SelectStuff.SetSelectedPage("No");
			}
			button.tooltips = GameDefine.GetBeMadeTip(p.thingDef.Item.BeMade) + "\n" + p.thingDef.Desc;
			if (Building.def.Building.SelectProduceStuff > 0)
			{
				button.tooltips += "\n<font color=#0000FF>[右击可指定原材料]</font>";
			}
		}

		selectList.ResizeToFit(selectList.numChildren);
	}

	private void SelectStuff(EventContext context)
	{
		var button = context.sender as UI_Bnt_ProduceItem;
		// This works only because UpdateSelectList adds exactly one button per menu entry, in the
		// same order. Child index 2 is therefore menu entry 2.
		int index = selectList.GetChildIndex(button);
		var data = Building.ProduceMachine.m_lisProduceMenu[index];
		
		// The chosen def is written straight into the menu entry. A null result clears the choice
		// and restores the generic icon.
		Wnd_SelectStuff.Instance.Select(data.thingDef, def =>
		{
			if (def != null)
			{
				button.m_Stuff.icon = def.GetTexPath();
				data.StuffDef = def;
				button.m_Stuff.m_icon.color= def.Color;
			}
			else
			{
				data.StuffDef = null;
				button.m_Stuff.icon = "res/Sprs/ui/icon_anything";
			}
		});
	}

	private void __clickSelectItem(EventContext context)
	{
		GButton button = (GButton) context.data;
		int index = selectList.GetChildIndex(button);

		// The task is queued by menu index, not by def, so the index must still match the
		// building's current menu.
		Building.ProduceMachine.AddTask(index, -1);

		// The replay command stores the building ID and the same index, so replaying it can queue
		// the same entry again.
		ReplayMgr.Instance.RecordCMD(new ReplayCommandBuildingProduce(Building.ID, index, false));
	}

    protected override void OnUpdate()
    {
        base.OnUpdate();
        ProduceList.OnUpdate(0);
    }
}
