/*
 * Shows a floating FairyGUI label for either a thing or an area inside the main game window. Show
 * subscribes to update events and Hide unsubscribes. Each handler ignores events for other things
 * or areas and calls UpdateBase, which picks the label's mode and rebuilds its title and, for
 * buildings, the list of requested items. Update follows the target on screen, fills the NPC work
 * progress bar and re-runs UpdateBase on a building timer. CheckShow holds the visibility rules,
 * which depend on camera zoom, light, selection and the Left Alt key.
 */
using System;
using ObnoVo;
using ObnoVo.UI.InGame;
using FairyGUI;
using UnityEngine;
using ObnoVo.Fight;
using UnityEngine.Scripting;

public class ThingHUD
{

    public bool IsShowing { get; private set; }
    private AreaBase area;
    private Thing thing;
    private UI_ThingHUD UIInfo;
    public ThingHUD(Thing t, AreaBase a)
    {
        this.thing = t;
        this.area = a;
        // Inserted at index 1 when the window already has children, so it sits just above the
        // first child; otherwise it is appended.
        UIInfo = UIPackage.CreateObjectFromURL("ui://0xrxw6g7swr650") as UI_ThingHUD;
        if (Wnd_GameMain.Instance.numChildren > 0)
        {
            Wnd_GameMain.Instance.AddChildAt(UIInfo, 1);
        }
        else
        {
            Wnd_GameMain.Instance.AddChild(UIInfo);
        }
        // Not touchable, so clicks pass through to whatever lies under the label.
        UIInfo.opaque = false;
        UIInfo.touchable = false;
        // Filled once at construction, even before Show is called.
        UpdateBase();
    }

    public void Show()
    {
        // This guard keeps the handlers from being registered twice.
        if (IsShowing)
        {
            return;
        }
        EventMgr.Instance.RegisterEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
        EventMgr.Instance.RegisterEvent(g_emEvent.AreaUpdate, OnAreaUpdate);
        if(thing != null && thing.ThingType == g_emThingType.Building)
        {
            // Bag request events are followed only for buildings, whose label lists the requested
            // items.
            EventMgr.Instance.RegisterEvent(g_emEvent.BagBegUpdate, OnBagBegUpdate);
        }
        UIInfo.visible = true;
        IsShowing = true;
        UpdateBase();
    }

    void OnBagBegUpdate(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
            return;
        UpdateBase();
    }

    void OnThingHUDUpdate(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
            return;
        // objs[0] must be a bool; true forces an item's count into the title.
        bool b = (bool)objs[0];
        UpdateBase(true, b);
    }



    // 监听Thing刷新数据 更新名字等
    void OnThingUpdateData(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
            return;

        UpdateBase();
    }

    void OnAreaUpdate(Thing t, params object[] objs)
    {
        // The area arrives in objs[0]; the thing argument is not used here.
        AreaBase a = objs[0] as AreaBase;
        if (area == null || a != area)
            return;
        UpdateBase();
    }

    Vector3 lastpos = Vector3.zero;
    float osize = 0;
    /// <summary>
    /// Compares camera position plus the thing's view position, and the orthographic size, against
    /// the cached values. It stores the new values and returns true when either differs, so the
    /// label moves only after a pan, a zoom or a move of the thing.
    /// </summary>
    bool CheckChange()
    {

        if (MapCamera.Instance.transform.position + thing.ViewPos != lastpos || MapCamera.Instance.MainCamera.orthographicSize != osize)
        {
            lastpos = MapCamera.Instance.transform.position + thing.ViewPos;
            osize = MapCamera.Instance.MainCamera.orthographicSize;
            return true;
        }
        return false;
    }


    public bool CheckShow()
    {
        Camera cam = MapCamera.Instance.MainCamera;
        if (cam == null)
        {
            return false;
        }

        // Things count only when AtG is set. They must be lit and on screen before any other rule
        // applies, and holding Left Alt then shows every such label.
        if(thing != null && thing.AtG)
        {
            if (!thing.InLight)
            {
                return false;
            }

            if (!MapCamera.Instance.InScreen(thing.Pos))
            {
                return false;
            }

            if (Input.GetKey(KeyCode.LeftAlt))
            {
                return true;
            }
            if(thing.ThingType == g_emThingType.Npc)
            {
                // NPC labels show when the global ShowNpcHud value is positive, when fighting, at
                // zoom 10 or closer, when selected, or for enemies whose race type is not 0.
                if (GlobleDataMgr.Instance.GetInt("ShowNpcHud") > 0)
                    return true;
                if (thing.InLight)
                    if ((thing.FightBody != null && thing.FightBody.IsFighting) || cam.orthographicSize <= 10 || thing.IsSelected || (thing.Camp == g_emFightCamp.Enemy && (thing as Npc).Race.RaceType != 0))
                    {
                        return true;
                    }
                return false;
            }else if(thing.ThingType == g_emThingType.Item)
            {
                if (cam.orthographicSize <= 6 || thing.IsSelected)
                {
                    return true;
                }
                return false;
            }else if(thing.ThingType == g_emThingType.Building)
            {
                BuildingThing b = thing as BuildingThing;
                // When zoomed out beyond 6, a building label is hidden unless its production
                // machine has tasks and FreeTime is at least 600.
                if (cam.orthographicSize > 6)
                {
                    if(b.ProduceMachine == null || b.ProduceMachine.GetTaskCount() <= 0 || b.ProduceMachine.FreeTime < 600)
                    {
                        return false;
                    }
                }
                // After that, the label shows only if some bag request has no command or has a
                // command that is not disabled.
                if(b.Bag != null && b.Bag.m_lisGetingList != null)
                {
                    foreach (var item in b.Bag.m_lisGetingList)
                    {
                        if (item.cmd != null && item.cmd.ActDisable)
                            continue;
                        return true;
                    }
                }
                return false;
            }
        }else if(area != null)
        {
            // Area labels show when zoomed out to 16 or more, or while AreaMgr is showing this
            // area by its def name.
            if (cam.orthographicSize >= 16 || AreaMgr.Instance.Showing == area.def.Name)
            {
                return true;
            }
            return false;
        }

        return false;
    }

    private float buildingupdate = 1;

    private void UpdateBase(bool now = true, bool countmust = false)
    {
        if (thing != null)
        {
            if (thing.ThingType == g_emThingType.Npc && !(thing as Npc).IsPuppet)
            {
                // Mode index: the camp value plus 2 for ordinary NPCs (camp 1 gives 3), 4 for
                // visitors, 0 for items and puppets, 6 for buildings and 1 for areas.
                UIInfo.m_Mode.selectedIndex = (int)thing.Camp + 2;
                Npc n = thing as Npc;
                if (n.IsVistor)
                {
                    UIInfo.m_Mode.selectedIndex = 4;
                }
            }
            else if (thing.ThingType == g_emThingType.Item || (thing.ThingType == g_emThingType.Npc && (thing as Npc).IsPuppet))
            {
                UIInfo.m_Mode.selectedIndex = 0;
            }

            if (thing.ThingType == g_emThingType.Building )
            {
                UIInfo.m_Mode.selectedIndex = 6;
            }
        }
        else if (area != null)
        {
            UIInfo.m_Mode.selectedIndex = 1;
        }
        string name = string.Empty;


        if (thing != null)
        {
            if (thing.ThingType == g_emThingType.Building)
            {
                // Re-arms the 4 to 6 second countdown in Update, so a building refreshes at a
                // random interval.
                buildingupdate = UnityEngine.Random.Range(4f,6f);
                BuildingThing bt = thing as BuildingThing;
                if (bt.def.Building.ProduceKind != 0)
                {
                    name = thing.GetName();
                }
                else
                {
                    // Buildings without a produce kind get no title.
                    name = null;
                }
                // The request list is rebuilt from the pool on every call.
                UIInfo.m_NeedList.RemoveChildrenToPool();
                foreach (var item in bt.Bag.m_lisGetingList)
                {
                    if (item.cmd != null && item.cmd.ActDisable)
                        continue;
                    if (!string.IsNullOrEmpty(item.name))
                    {
                        UI_Button_BegIcon icon = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                        var def = ThingMgr.Instance.GetDef(g_emThingType.Item, item.name);
                        icon.icon = string.Format("thing://{0},{1},{2}", (int)def.Type, def.Name, null);
                        icon.m_icon.color = def.Color;
                        icon.m_Mode.selectedIndex = 0;
                        // Enough state: 1 when the command has locked the items; otherwise 2 when
                        // the locked count exceeds the warehouse stock of that item, and 0 when
                        // stock covers it.
                        bool h = item.cmd != null && item.cmd.HaveLocked;
                        if (!h)
                        {
                            if (item.locktool.LockCount > World.Instance.Warehouse.GetItemCount(item.name))
                            {
                                icon.m_Enough.selectedIndex = 2;
                            }
                            else
                            {
                                icon.m_Enough.selectedIndex = 0;
                            }
                        }
                        else
                        {
                            icon.m_Enough.selectedIndex = 1;
                        }

                        
                    }
                    else if (item.lables != null)
                    {
                        // Label requests bound to a specific item through WorkParam2 show that
                        // item by ID and compare against stock of its def name. Other label
                        // requests show mode 1 and ask the warehouse whether the labels can supply
                        // the count.
                        CommandBagBegItem cmd = item.cmd;
                        if (cmd != null && cmd.WorkParam2 != null)
                        {
                            ItemThing i = item.cmd.WorkParam2 as ItemThing;

                            UI_Button_BegIcon icon = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                            icon.m_Mode.selectedIndex = 0;
                            icon.icon = string.Format("thingid://{0}", i.ID);
                            bool h = cmd.HaveLocked;
                            if (!h)
                            {
                                if (item.locktool.LockCount > World.Instance.Warehouse.GetItemCount(i.def.Name))
                                {
                                    icon.m_Enough.selectedIndex = 2;
                                }
                                else
                                {
                                    icon.m_Enough.selectedIndex = 0;
                                }
                            }
                            else
                            {
                                icon.m_Enough.selectedIndex = 1;
                            }

                        }
                        else {
                            UI_Button_BegIcon icon = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                            icon.m_Mode.selectedIndex = 1;
                            if (cmd == null || !cmd.HaveLocked)
                            {
                                if (World.Instance.Warehouse.CheckLableCount(item.lables, item.count))
                                {
                                    icon.m_Enough.selectedIndex = 0;
                                }
                                else
                                {
                                    icon.m_Enough.selectedIndex = 2;
                                }
                            }
                            else
                            {
                                icon.m_Enough.selectedIndex = 1;
                            }
                        }
                    }
                }
            }
            else
            {
                
                // A rate of 3 or higher opens a colour tag with the rate colour, except for NPCs
                // that do not belong to the player.
                if ((thing.Rate >= 3) && !(thing.ThingType == g_emThingType.Npc && !thing.IsPlayerThing))
                {
                    Color rc = GameDefine.GetRateColor(thing.Rate);
                    
                    name = string.Format("[color=#{0}]{1}", GameUlt.Color2HtmlString(rc), thing.GetName());
                }
                else
                {
                    name = thing.GetName();
                }

                if (thing.ThingType == g_emThingType.Item)
                {
                    if (countmust || thing.IsSelected)
                    {
                        // The count follows the name in small type; for example, "Wood" with a
                        // count of 5 becomes "Wood[size=10](5)[/size][/color]".
                        name = string.Format("{1}[size=10]({0})[/size][/color]", thing.Count, name);
                    }
                }
                if (thing.ThingType == g_emThingType.Item)
                {
                    // Items with any YouPower or LingPower get a leading asterisk.
                    if((thing as ItemThing).YouPower > 0 || (thing as ItemThing).LingPower > 0)
                        name = "*" + name;
                }
            }


        }
        else if (area != null)
        {
            name = area.Name;
        }
        UIInfo.title = name;
    }

    public void Hide()
    {
        if (!IsShowing)
        {
            return;
        }
        this.IsShowing = false;
        UIInfo.visible = false;
        // Removes all four handlers, including the bag one, for every kind of target.
        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.AreaUpdate, OnAreaUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.BagBegUpdate, OnBagBegUpdate);
    }

    public void Dispose()
    {
        // Hide runs first so the handlers are removed before the UI object is disposed.
        this.Hide();
        UIInfo.Dispose();
        UIInfo = null;
    }

    public void Update()
    {
        Camera cam = MapCamera.Instance.MainCamera;
        
        if (thing != null)
        {
            if(thing.ThingType == g_emThingType.Npc)
            {
                if (CheckChange())
                {
                    Vector3 screenPos = cam.WorldToScreenPoint(thing.ViewPos);
                    // Unity screen y runs up from the bottom and FairyGUI's runs down from the
                    // top, so y is flipped before converting to GRoot local coordinates.
                    screenPos.y = Screen.height - screenPos.y;
                    Vector2 pos1 = GRoot.inst.GlobalToLocal(screenPos);
                    UIInfo.xy = pos1;
                }
                Npc n = thing as Npc;
                if (n.JobEngine.CurJob != null)
                {
                    ToilBase t = n.JobEngine.CurJob.GetCurToil();
                    // A toil with nonzero progress shows the bar filled to 1 minus its progress;
                    // for example, 0.25 gives 0.75.
                    if (t != null && t.Progress != 0)
                    {
                        UIInfo.m_Progress.visible = true;
                        UIInfo.m_Progress.fillAmount = 1 - t.Progress;
                    }
                    else
                    {
                        UIInfo.m_Progress.visible = false;
                    }
                }
                else
                {
                    UIInfo.m_Progress.visible = false;
                }
            }
            else if (thing.ThingType == g_emThingType.Item)
            {
                if (CheckChange())
                {
                    Vector3 screenPos = cam.WorldToScreenPoint(thing.ViewPos);
                    screenPos.y = Screen.height - screenPos.y;
                    Vector2 pos1 = GRoot.inst.GlobalToLocal(screenPos);
                    UIInfo.xy = pos1;
                }
            }
            else if (thing.ThingType == g_emThingType.Building)
            {
                if (CheckChange())
                {
                    Vector3 screenPos = cam.WorldToScreenPoint(thing.ViewPos);
                    screenPos.y = Screen.height - screenPos.y;
                    Vector2 pos1 = GRoot.inst.GlobalToLocal(screenPos);
                    UIInfo.xy = pos1;
                }
                // Counts down the timer set by UpdateBase; reaching zero calls UpdateBase, which
                // sets the timer again.
                if(buildingupdate > 0)
                {
                    buildingupdate -= Time.deltaTime;
                    if (buildingupdate <= 0)
                    {
                        UpdateBase();
                    }
                }
            }
        }
        else if (area != null)
        {
            
            // Areas are repositioned on every call without CheckChange, and the label is set
            // visible each time.
            Vector3 screenPos = cam.WorldToScreenPoint(area.Center);
            screenPos.y = Screen.height - screenPos.y;
            Vector2 pos1 = GRoot.inst.GlobalToLocal(screenPos);
            UIInfo.xy = pos1;
            UIInfo.visible = true;
        }

    }
}
