/*
 * Drives the in-game selection panel, which shows details and command buttons for one selected
 * thing (NPC, building, item or plant), one area, or several NPCs at once. The constructor wires
 * every fixed button handler once. ShowThing and ShowThings then choose what is selected and hand
 * off to UpdateThing or UpdateThings. Those pick a Show* method to fill the panel and call
 * UpdateBnts to rebuild the pooled command, story, magic and skill buttons. OnUpdate repeats the
 * refresh every frame while the panel is visible, so the Show* methods must be safe to run again
 * and again. The fields thing, area and things hold the current selection and are shared by all
 * handlers; the single-selection fields are cleared at the start of each ShowThing call.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;


public class Panel_ThingInfo : Panel_Base
{
    /// <summary>
    /// Text colours for a room-kind line in the feng shui tooltip, indexed by the room's per-kind
    /// result in RoomFengshuiRs; index 0 and 1 are reds, index 2 is green.
    /// </summary>
    static string[] DesColor = new string[] { "FF0000", "660000", "009900" };
    /// <summary>
    /// Prefix markers that pair with DesColor by the same per-kind index, so a result of 2 prints a
    /// green "+++" and a result of 0 a red "---".
    /// </summary>
    static string[] DesFlag = new string[] { "---", "-", "+++" };
    /// <summary>
    /// Prefix markers for one building's feng shui rank, indexed by the integer value of
    /// BuildingThing.FengShui; index 0 is blank, indexes 1 to 3 are pluses and 4 to 6 are minuses.
    /// </summary>
    static string[] FlagTxt = new string[] { string.Empty, "+++", "++", "  +", "-", "--", "---" };
    private UI_Panel_ThingInfo Panel;
    /// <summary>
    /// Multi-selection list set by ShowThings; while it holds more than one entry, OnUpdate
    /// refreshes through UpdateThings instead of the single-thing path.
    /// </summary>
    List<Thing> things;
    /// <summary>
    /// Single selected thing; ShowThing clears it and area together, so at most one of the two is
    /// normally set after a call.
    /// </summary>
    Thing thing;
    AreaBase area;
    Panel_BuildingProduceList ProduceList;
    GameObject SelectObj;
    /// <summary>
    /// NPC most recently shown by ShowNpc, used so the hot point is added once per selection rather
    /// than on every per-frame refresh.
    /// </summary>
    Npc lastnpc;



    /// <summary>
    /// Labels for the automatic target mode, indexed directly by Npc.TargetMode, so TargetMode must
    /// stay within 0 to 2 when the target tooltip is read.
    /// </summary>
    private string[] Targettxt = new string[] { "仅外门", "仅内门", "外门及内门" };
    public Panel_ThingInfo(UI_Panel_ThingInfo p)
    {
        Panel = p;
        // The production list sub-panel gets its own wrapper; UpdateThing resets its building each
        // refresh and ShowBuilding sets it again when the building has a production queue.
        ProduceList = new Panel_BuildingProduceList(Panel.m_Producelist);
        Panel.m_cmdbnts.opaque = false;
        // Moves the map camera to the selected thing, or to the first grid cell of the selected
        // area; an area with an empty grid list would fail on index 0.
        Panel.m_n24.onClick.Add(() =>
        {
            if (thing != null)
            {
                MapCamera.Instance.LockAtThing(thing);
            }

            if (area != null)
            {
                MapCamera.Instance.LookKey(area.m_lisGrids[0]);
            }
        });
        // The practice-mode list maps its child order straight onto g_emPracticeBehaviourKind, so
        // the clicked child's index becomes the new mode; reordering the list children changes
        // which mode each button sets.
        Panel.m_n47.onClickItem.Add((EventContext context) =>
        {
            Npc n = thing as Npc;
            if (n == null)
            {
                return;
            }
            int index= Panel.m_n47.GetChildIndex(context.data as GObject);
            n.PropertyMgr.Practice.ChangeMode((g_emPracticeBehaviourKind)index);
        });

        Panel.m_n60.onClick.Add(ChangeName);
        Panel.m_n12.onClick.Add(ChangeName);
        string tip;
        // Gives the first four practice-mode buttons their tooltips by position; any child beyond
        // index 3 gets an empty tooltip.
        for (int i = 0; i < Panel.m_n47.numChildren; i++)
        {
            GObject child = Panel.m_n47.GetChildAt(i);
            tip = string.Empty;
            switch (i)
            {
                case 0:
                    tip = "弟子会自己安排修炼时间和行为";
                    break;
                case 1:
                    tip = "[境界]持续修行功法直到功法达到瓶颈";
                    break;
                case 2:
                    tip = "[心境]持续调整心境直到心境无暇";
                    break;
                case 3:
                    tip = "[练功]自主进行练习，获取较多参悟经验。";
                    break;
            }
            child.tooltips = tip;
        }


        // Each NPC info button toggles one tab of the NPC info window: when the window is already
        // showing that tab the click hides it, otherwise it opens or switches to it. The tab
        // indexes used are Info 0, Mood 1, Health 2, Parctice 3 and Equpt 4. The Info button only
        // hides when teach mode is off, so in teach mode it always reopens.
        Panel.m_NpcInfoBnts.onClickItem.Add((EventContext context) =>
        {
            GButton button = context.data as GButton;
            switch (button.name)
            {
                case "Info":
                    if (Wnd_NpcInfo.Instance.isShowing&& Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex==0 && !GameMain.Instance.TeachMode)
                    {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                    else
                    {
                        Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc,0);
                    }                   
                    break;
                case "Equpt":
                    if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 4)
                    {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                    else
                    {
                        Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc,4);
                    }                   
                    break;
                case "Mood":
                    if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 1)
                    {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                    else
                    {
                        Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 1);
                    }
                    break;
                case "Health":
                    if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 2)
                    {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                    else
                    {
                        Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 2);
                    }
                    break;
                case "Parctice":
                    if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 3)
                    {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                    else
                    {
                        Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc,3);
                    }
                    break;

            }
        });
        // With foldInvisibleItems on, the buttons hidden by ShowNpc for a given race take up no
        // space in the list.
        Panel.m_NpcInfoBnts.foldInvisibleItems = true;
        foreach (var item in Panel.m_NpcInfoBnts.GetChildren())
        {
            item.tooltips = item.asButton.title;
        }

        // 攻击模式按钮
        Panel.m_atk.onClick.Add(() =>
        {
            if (Panel.m_Mode.selectedIndex == 10)
            {
                if (things == null|| things.Count==0)
                {
                    return;
                }
                UIMainMenuListDef_Data d = new UIMainMenuListDef_Data()
                {
                    Icon = "res/Sprs/ui/flag",
                };
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, d, new object[] { things, g_emIndividualCommandType.MulAttack });
                return;
            }

            Npc n = thing as Npc;
            if (n == null)
            {
                return;
            }

            UIMainMenuListDef_Data data = new UIMainMenuListDef_Data()
            {
                Icon = "res/Sprs/ui/flag",
            };
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, new object[] { n, g_emIndividualCommandType.Attack });
        });

        // Right-click flips the attack mode between 0 and 1; GetAtkTip shows mode 0 as defeat and
        // mode 1 as kill.
        Panel.m_atk.onRightClick.Add(() =>
        {
            if (Panel.m_atk.grayed) { return; }

            Npc n = thing as Npc;
            if (n == null)
            {
                return;
            }
            n.AtkMode = n.AtkMode == 0 ? 1 : 0;
        });

        // Toggles the defend mode between 0 and 1, ignored while the button is greyed out.
        Panel.m_def.onClick.Add(() =>
        {
            if (Panel.m_def.grayed) { return; }

            Npc n = thing as Npc;
            if (n == null)
            {
                return;
            }

            n.DefMode = n.DefMode == 0 ? 1 : 0;
        });

        // Cycles the automatic target mode. A non-disciple goes 0, 1, 2, 0 and so on; a disciple
        // wraps to 1, so once past 0 it cycles 1, 2, 1. ShowNpc also greys the button for
        // non-disciples, so only disciples reach this handler through a click.
        Panel.m_target.onClick.Add(() =>
        {
            if (Panel.m_target.grayed) { return; }

            Npc n = thing as Npc;
            if (n == null)
            {
                return;
            }

            n.TargetMode++;
            if (n.TargetMode == 3)
            {
                if (n.IsDisciple)
	            {
                      n.TargetMode = 1;
	            }else
	            {
                     n.TargetMode = 0;
	            }
            }
        });


        // Orders a retreat. The NPC's fight is interrupted, RunAway is set to 180 and a JobRunAway
        // job starts at once, so the flee replaces the current job instead of waiting in the
        // queue. In multi-selection mode every NPC in the list retreats and the grey state is not
        // checked.
        Panel.m_atkleave.onClick.Add(() =>
        {
            if (Panel.m_Mode.selectedIndex == 10)
            {
                if (things == null || things.Count == 0)
                {
                    return;
                }

                // The loop variable shadows the thing field, so inside this loop thing means each
                // listed entry and not the single selection.
                foreach (var thing in things)
                {
                    Npc tn = thing as Npc;
                    if (tn != null)
                    {
                        tn.FightBody.InterruptFight();
                        tn.FightBody.RunAway = 180;
                        tn.JobEngine.BeginJobImmediately( JobMgr.Instance.CreateJob("JobRunAway", null, true));
                    }
                }
            }
            else
            {
                if (Panel.m_atkleave.grayed) { return; }

                Npc n = thing as Npc;
                if (n == null) {
                    return;
                }

                n.FightBody.InterruptFight();
                n.FightBody.RunAway = 180;
                n.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway",null, true)); 
            }
        });

        // The panel starts hidden and becomes visible only when ShowThing or ShowThings supplies
        // something to display.
        Panel.visible = false;
        

        Panel.m_buffs.opaque = false;
        // The priority buttons carry their priority as their text, so the label is parsed as the
        // value; a non-numeric label would throw in int.Parse. Items also run FixItem after their
        // priority changes.
        Panel.m_Level.onClickItem.Add((EventContext context) =>
        {
            if (thing == null)
            {
                return;
            }

            GButton button = context.data as GButton;
            int pri = int.Parse(button.text);
            thing.SetPriority(pri);
            if (thing.ThingType == g_emThingType.Item)
            {
                (thing as ItemThing).FixItem();
            }
        });

        // Clicking the mood bar opens the NPC info window on the mood tab, index 1.
        Panel.m_n28.onClick.Add(() =>
        {
            Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 1);
        });

        Panel.m_npcjineng.foldInvisibleItems = true;

        // The hot-key listener is registered here only once, while OnHide removes it, so after the
        // panel has been hidden once, hot keys stay off until something registers them again.
        EventMgr.Instance.RegisterEvent(g_emEvent.HotKey,            OnHotKey);
    }



    /// <summary>
    /// Renames the current selection, and only while the rename button is visible. Areas and
    /// non-NPC things, puppets and zombies get a single-text message box. Real NPCs get the surname
    /// and given-name input. Every path rejects empty input, the text "0", and any text that
    /// GameUlt.WordCheck flags.
    /// </summary>
    private void ChangeName()
    {
        if (!Panel.m_n60.visible)
        {
            return;
        }

        if (area!=null)
        {
            Wnd_Message.Show(area.Name, 2, delegate (string name)
            {
                if (!string.IsNullOrEmpty(name) && name!="0")
                {
                    if (GameUlt.WordCheck(name))
                    {
                        Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1);
                        return;
                    }

                    // The callback reads the area field when the dialog returns, not when it
                    // opened, so the null check guards against the selection having been cleared
                    // in between.
                    if (area != null)
                    {
                        area.ChangeName(name); 
                    }
                }
            }, true, "修改名称", 1, 0, area.Name);
        }
        else if (thing!=null)
        {
            if (thing.ThingType!=g_emThingType.Npc || (thing as Npc).IsPuppet || (thing as Npc).IsZombie)
            {
                Wnd_Message.Show(thing.GetName(), 2, delegate (string name)
                {
                    if (!string.IsNullOrEmpty(name) && name != "0")
                    {
                        if (GameUlt.WordCheck(name))
                        {
                            Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1);
                            return;
                        }

                        if (thing != null)
                        {
                            thing.SetName(name); 
                        }
                    }
                }, true, "修改名称", 1, 0, thing.GetName());
            }
            else
            {
                Npc n = thing as Npc;
                if (n == null)
                {
                    return;
                }

                // NPCs flagged ComeNpc cannot be renamed at all; the player sees a message and no
                // input box opens.
                if (n.ComeNpc)
                {
                    Wnd_Message.Show("轮回者不能改变姓名。", 1);
                    return;
                }
                Wnd_InputNpc.Instance.InputName((string f, string l, string mid, g_emNpcSex s)=>
                {
                    if (string.IsNullOrEmpty(f) || string.IsNullOrEmpty(l))
                    {
                        return;
                    }

                    if (n == null)
                    {
                        return;
                    }

                    // The word check runs on the surname and given name joined together, so a
                    // flagged word split across the two parts is still caught.
                    if (GameUlt.WordCheck(f + l))
                    {
                        Wnd_Message.Show("文中含有敏感词汇，请斟酌后重书。", 1);
                        return;
                    }

                    n.PropertyMgr.ChangeName(f, l);
                    // Firing ThingUpdate lets listeners refresh; OnThingUpdateData on this panel
                    // reacts when n is still the shown thing.
                    EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, n);
                }, n.PropertyMgr.PrefixName, n.PropertyMgr.SuffixName);
            }
        }
    }

    /// <summary>
    /// Cancels the selection in the main game window as well as hiding the panel, so the map
    /// selection and the panel stay in step.
    /// </summary>
    public void Hide()
    {
        Wnd_GameMain.Instance.CancelSelect();
        Panel.visible = false;
    }

    /// <summary>
    /// Handler for ThingUpdate events. Only the currently shown thing triggers a full redraw
    /// through ShowThing, which also removes and re-registers this handler.
    /// </summary>
    private void OnThingUpdateData(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
        {
            return;
        }

        ShowThing(thing);
    }

    /// <summary>
    /// Fills the panel for a single thing or area and is called every frame from OnUpdate. With
    /// both arguments null it hides the panel and forgets lastnpc. Each non-NPC branch clears
    /// lastnpc too, so selecting the same NPC again later counts as a new selection. A hidden NPC
    /// hides the panel through Hide and returns before any buttons are built.
    /// </summary>
    void UpdateThing(Thing t=null,AreaBase a= null)
    {
        ProduceList.SetBuilding(null);
        if (t == null && a == null)
        {
            lastnpc = null;
            Panel.visible = false;
            return;
        }

        Panel.visible = true;

        if (t != null)
        {
            switch (t.def.Type)
            {
                case g_emThingType.Building:
                    ShowBuilding();
                    lastnpc = null;
                    break;
                case g_emThingType.Item:
                    ShowItem();
                    lastnpc = null;
                    break;
                case g_emThingType.Npc:
                    if ((t as Npc).IsHide)
                    {
                        Hide();
                        return;
                    }
                    ShowNpc();
                    break;
                case g_emThingType.Plant:
                    ShowPlant();
                    lastnpc = null;
                    break;
            }
        }

        if (a != null)
        {
            // The highlight is applied to the area field, which ShowThing set from the same
            // argument before calling here.
            area.Show(true);
            ShowArea();
        }

        if (t != null || a!=null)
        {
            UpdateBnts();
        }
    }

    /// <summary>
    /// Entry point for a group selection. A single-entry list is sent to the main window's normal
    /// single-thing display. Otherwise ShowThing with no arguments clears the single selection and
    /// hides the panel, and only then is the list stored and drawn, so UpdateThings is what makes
    /// the panel visible again.
    /// </summary>
    public void ShowThings(List<Thing> ts)
    {
        things = null;

        if (ts == null)
        {
            return;
        }

        if (ts.Count==1)
        {
            Wnd_GameMain.Instance.ShowThingInfo(ts[0]);
            return;
        }

        ShowThing();

        things = ts;
        UpdateThings();
    }

    /// <summary>
    /// Lays out the multi-NPC view on page index 10. Defend and target buttons are hidden and
    /// attack and retreat are enabled for the whole group. One pooled head cell is created or
    /// reused for each living, valid, non-corpse NPC, and leftover cells are returned to the pool.
    /// </summary>
    private void ShowNpcs()
    {
        Panel.m_Mode.selectedIndex= 10;

        Panel.m_atk.grayed = false;
        Panel.m_atk.m_AtkMode.selectedIndex = 0;
        Panel.m_atk.SetTooltip(null);

        Panel.m_atkleave.grayed = false;
        Panel.m_def.visible = false;
        Panel.m_target.visible = false;

        Panel.m_atk.visible = true;
        Panel.m_atkleave.visible = true;

        // Sort key is the ID subtracted from 900000000 for disciples and from 0 for others,
        // compared in descending order. This puts disciples first and then lower IDs first inside
        // each group. For example, disciple ID 5 has key 899999995, disciple ID 7 has 899999993
        // and non-disciple ID 3 has -3, giving the order 5, 7, 3.
        things.Sort((Thing n1, Thing n2) =>
        {
            return (((n2 as Npc).IsDisciple ? 900000000 : 0) - n2.ID).CompareTo(((n1 as Npc).IsDisciple ? 900000000 : 0) - n1.ID);
        });
        // index counts only the NPCs actually shown, so dead or invalid entries leave no gaps in
        // the head list and reuse starts from the first cell.
        int index = -1;
        for (int i = 0; i < things.Count; i++)
        {
            Npc n = things[i] as Npc;
            if (n.IsDeath || !n.IsValid || n.IsCorpse)
            {
                continue;
            }

            index++;
            UI_Bnt_NpcHead cell = null;
            if (Panel.m_n131.numItems> index)
            {
                cell = Panel.m_n131.GetChildAt(index) as UI_Bnt_NpcHead;
            }

            if (cell==null)
            {
                cell = Panel.m_n131.AddItemFromPool() as UI_Bnt_NpcHead;
            }

            Wnd_GameMain.UpdateNpcHead(cell, n);
            cell.data3 = n;
            cell.onClick.Add(OnNpcsItemClick);
        }

        // Trims surplus cells from the end. With 5 cells and 3 shown NPCs, index is 2, so cells 4
        // and 3 go back to the pool.
        if (Panel.m_n131.numItems>index + 1)
        {
            for (int i = Panel.m_n131.numChildren - 1; i > index; i--)
            {
                Panel.m_n131.RemoveChildToPoolAt(i);
            }
        }
    }

    /// <summary>
    /// Control-click removes the clicked NPC from the group and reselects the rest; a plain click
    /// replaces the group with just the clicked NPC.
    /// </summary>
    private void OnNpcsItemClick(EventContext context)
    {
        UI_Bnt_NpcHead button = context.sender as UI_Bnt_NpcHead;
        if (UnityEngine.Input.GetKey(KeyCode.LeftControl))
        {
            List<Thing> newlist = new List<Thing>();
            newlist.AddRange(things);
            newlist.Remove(button.data3 as Thing);
          
            UnityEngine.Debug.Log((button.data3 as Thing).GetName());
            UnityEngine.Debug.Log(Panel.m_n131.GetChildIndex(button));
            UILogicMode_Select.Instance.ClearSelect();
            UILogicMode_Select.Instance.SelectNpcs(newlist);
        }
        else
        {
            UILogicMode_Select.Instance.SelectThing(button.data3 as Thing);
        }
    }

    /// <summary>
    /// Shows the group view when the list is non-empty; only a list whose first entry is an NPC
    /// gets the head layout, and other lists leave the panel visible with its previous contents.
    /// </summary>
    private void UpdateThings()
    {
        if (things == null|| things.Count==0)
        {
            Panel.visible = false;
            return;
        }

        Panel.visible = true;
        if (things[0].ThingType==g_emThingType.Npc)
        {
            ShowNpcs();
        }
    }

    /// <summary>
    /// Changes the single selection. It first unhighlights any previous area and restores all area
    /// displays, then detaches the update listeners and clears thing and area. It then attaches to
    /// the new thing or area, sets the title, plays a click sound and finally calls UpdateThing.
    /// Passing no arguments therefore clears the selection and hides the panel.
    /// </summary>
    public void ShowThing(Thing t = null, AreaBase a = null)
    {
        if (area != null)
        {
            area.Show(false,true);
            AreaMgr.Instance.ShowAllArea();
        }

        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdateData);
        thing = null;
        area = null;
        Panel.m_fengshui.visible = false;
        Panel.m_ExInfo.selectedIndex = 0;
        if (t!=null)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
            EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdateData);
            thing = t;
            thing.Selected(true);
            Panel.m_n12.text = t.GetName();
            Panel.m_count.text = "x" + t.Count;
            Panel.m_ExInfo.selectedIndex = 0;
            // The element kind is used directly as the page index of the element indicator, so the
            // enum order must match that controller's pages.
            Panel.m_n16.m_Fouls.selectedIndex = (int)t.ElementKind;
            if (t.ThingType == g_emThingType.Npc)
            {
                GameWatch.Instance.PlayUIAudio("Sound/UI/clicknpc");
            }
            else
            {
                GameWatch.Instance.PlayUIAudio("Sound/UI/click");
            }
        }

        if (a!=null)
        {
            area = a;
            Panel.m_n12.text = "一个区域";
            // Showing all areas with the selected area's definition name filters the map display
            // down to areas of that kind.
            AreaMgr.Instance.ShowAllArea( area.def.Name);
            GameWatch.Instance.PlayUIAudio("Sound/UI/click");
        }

        UpdateThing(t,a);
        if ((t != null && !t.IsHide) || a!=null)
        {
            UpdateBnts();
        }
    }

    private void OnBntTouchBegin(EventContext context)
    {
        if (thing == null)
        {
            return;
        }

        if (SelectObj == null)
        {
            SelectObj = UnityEngine.Object.Instantiate(Resources.Load("SelectObj")) as GameObject;
        }
        SelectObj.SetActive(false);

        GButton button = context.sender as GButton;
        if (button == null)
        {
            return;
        }

        ThingUIActionBntBase data = button.data as ThingUIActionBntBase;
        if (data == null)
        {
            return;
        }

        if (!data.IsEnable(thing, area))
        {
            return;
        }

        Vector3 pos = data.GetTargetPos(thing, area);
        if (pos == Vector3.zero)
        {
            MapRender.Instance.LineView.SetLine(998);
            return;
        }

        // Line slot 998 is shared by this method and OnBntTouchEnd; both must use the same id so
        // the preview line can be cleared.
        MapRender.Instance.LineView.SetLineBegin(998, thing);
        MapRender.Instance.LineView.LinkTarget(pos, 998);
        SelectObj.transform.position = pos;
        SelectObj.SetActive(true);
    }

    /// <summary>
    /// Hides the preview marker and clears the shared preview line when the pointer leaves the
    /// button.
    /// </summary>
    private void OnBntTouchEnd()
    {
        if (thing == null )
        {
            return;
        }

        if (SelectObj!=null)
        {
            SelectObj.SetActive(false);
        }

        MapRender.Instance.LineView.SetLine(998);
    }

    /// <summary>
    /// Runs a generic command button. Greyed or disabled actions are ignored. Any exception from
    /// the action is logged instead of being thrown out of the UI event. Actions marked Hide then
    /// close the panel.
    /// </summary>
    private void OnClickCMD(EventContext context)
    {
        UI_ThingCMDButton button = context.sender as UI_ThingCMDButton;
        if (button.grayed)
        {
            return;
        }

        ThingUIActionBntBase data = button.data as ThingUIActionBntBase;
        if (!data.IsEnable(thing, area))
        {
            return;
        }

        try
        {
            data.Act(thing, area);
        }
        catch (System.Exception e)
        {
            KLog.Err(e.ToString());
        }

        if (data.Hide)
        {
            Hide();
        }
    }

    /// <summary>
    /// The cell's data is the index into the thing's StoryBnts set by UpdateBnts. A simple action
    /// command is queued with the entry's cost and name; a missing animation falls back to "gain"
    /// and a missing icon to the hand icon. The index is kept in P1 and the command ID in
    /// thing.StoryCMD, and UpdateBnts uses both to show only that entry as a cancel button.
    /// </summary>
    private void OnClickStoryBnt(EventContext context)
    {
        UI_ThingCMDButton button = context.sender as UI_ThingCMDButton;

        int num = (int)button.data;
        var d = thing.def.StoryBnts[num];
        var cmd = thing.AddSimpleActionCommand(d.Cost, string.IsNullOrEmpty(d.Ani)? "gain": d.Ani, d.Name,
            "ThingStory", 0f, null, 1, string.IsNullOrEmpty(d.Icon)? "res/Sprs/ui/icon_hand": d.Icon, "SimpleAction");
        cmd.SetIcon();
        cmd.P1 = ExParam.Create(num);
        thing.StoryCMD = cmd.ID;
    }

    /// <summary>
    /// Finishes the pending story command by the ID stored on the thing and resets StoryCMD to 0,
    /// after which UpdateBnts lists every story entry again.
    /// </summary>
    private void OnClickStoryBntCancel(EventContext context)
    {
        UI_ThingCMDButton button = context.sender as UI_ThingCMDButton;
        var cmd = CommandMgr.Instance.FindCommandByID(thing.StoryCMD) as CommandSimpleAction;
        cmd.FinishCommand(true);
        thing.StoryCMD = 0;
    }

    /// <summary>
    /// Rebuilds all action buttons for the current selection into pooled lists, reusing existing
    /// cells by position. Story buttons come first, followed by the command list for the selection
    /// type. The magic or combat skill bar is built only for a player-owned disciple who is not a
    /// visitor. Because this runs every frame, each cell's handlers are removed before they are
    /// added so they do not pile up.
    /// </summary>
    public void UpdateBnts()
    {
        // The selection type comes from the select mode, but a selected NPC always uses the NPC
        // command list.
        g_emSelectThingSort st = UILogicMode_Select.Instance.CurSelectType;
        if (thing != null)
        {
            if (thing.ThingType == g_emThingType.Npc)
            {
                st = g_emSelectThingSort.Npc;
            }
        }

        int index = -1;
        // Story buttons need a thing that is actable, placed on the ground and working after being
        // put down, with story entries defined.
        if (thing != null && thing.Actable && thing.def.StoryBnts != null && thing.AtG && thing.CheckWorkingAfterPutdown())
        {
            for (int i = 0; i < thing.def.StoryBnts.Count; i++)
            {
                // While a story command is pending, only the entry whose index matches the
                // command's P1 is listed, titled with the cancel prefix; every other entry is
                // skipped.
                var cmd = CommandMgr.Instance.FindCommandByID(thing.StoryCMD) as CommandSimpleAction;
                var select = cmd != null && cmd.P1.Get<int>() == i;
                if (cmd != null && !select)
                {
                    continue;
                }

                var data = thing.def.StoryBnts[i];
                index++;
                UI_ThingCMDButton cell = null;
                // Cells past the current child count are taken from the pool; earlier cells are
                // reused in place, so story and command buttons share one running index.
                if (Panel.m_cmdbnts.numChildren <= index)
                {
                    cell = Panel.m_cmdbnts.AddItemFromPool() as UI_ThingCMDButton;
                }
                else
                {
                    cell = Panel.m_cmdbnts.GetChildAt(index) as UI_ThingCMDButton;
                }

                cell.title = (select ? "取消" : string.Empty) + data.Name;
                cell.selected = select;
                cell.tooltips = data.Desc;
                cell.icon = string.IsNullOrEmpty(data.Icon) ? "res/Sprs/ui/icon_hand" : data.Icon;
                cell.data = i;
                cell.onRollOver.Remove(OnBntTouchBegin);
                cell.onRollOut.Remove(OnBntTouchEnd);
                cell.onClick.Remove(OnClickCMD);
                cell.onClick.Remove(OnClickStoryBnt);
                cell.onClick.Remove(OnClickStoryBntCancel);
                if (!select)
                {
                    cell.onClick.Add(OnClickStoryBnt);
                }
                else
                {
                    cell.onClick.Add(OnClickStoryBntCancel);
                }
            }
        }

        Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>> dictionary = ThingUICommandDefine.sThingUICommands;
        if (dictionary != null && dictionary.ContainsKey(st))
        {
            var datas = dictionary[st];
            for (int num = 0; num < datas.Count; num++)
            {
                ThingUIActionBntBase data = datas[num];
                if (!data.IsVaild(thing, area))
                {
                    continue;
                }
                index++;
                UI_ThingCMDButton cell = null;
                if (Panel.m_cmdbnts.numChildren <= index)
                {
                    cell = Panel.m_cmdbnts.AddItemFromPool() as UI_ThingCMDButton;
                }
                else
                {
                    cell = Panel.m_cmdbnts.GetChildAt(index) as UI_ThingCMDButton;
                }
                // The definition's index and selection type are written back onto the shared
                // button data, so the command can be identified later by type and position.
                data.index = num;
                data.ThingSort = st;
                bool select = data.IsActed(thing, area);
                cell.title = (select ? "取消" : string.Empty) + data.Name;
                cell.selected = select;
                string tooltips = data.Desc;
                // Buttons tied to a work kind add a blue line naming that work to the tooltip.
                if (data.WorkKind != 0)
                {
                    tooltips += string.Format("\n[color=#0000FF]所属工作:{0}[/color]", GameDefine.GetWorkName(data.WorkKind, false));
                }

                // The plant-area button shows the chosen crop's name, description and icon in
                // place of the generic ones once the area has a plant set; without a crop it falls
                // back to the generic tooltip and icon.
                if (data.Flag == "PlantArea")
                {
                    AreaPlant areaPlant = area as AreaPlant;
                    if (string.IsNullOrEmpty(areaPlant.PlantName))
                    {
                        cell.tooltips = tooltips;
                        cell.icon = data.Icon;
                    }
                    else
                    {
                        ThingDef thingDef = ThingMgr.Instance.GetDef(g_emThingType.Plant, areaPlant.PlantName);
                        cell.tooltips = thingDef.ThingName + "\n" + thingDef.Desc;
                        cell.icon = thingDef.GetTexPath(0);
                    }
                }
                else
                {
                    cell.tooltips = tooltips;
                    cell.icon = string.IsNullOrEmpty(data.Icon) ? "res/Sprs/ui/icon_hand" : data.Icon;
                }

                cell.data = data;
                // Disabled commands still appear but greyed; OnClickCMD checks both the grey state
                // and IsEnable before acting.
                cell.grayed = !data.IsEnable(thing, area);
                cell.onClick.Remove(OnClickCMD);
                cell.onClick.Remove(OnClickStoryBnt);
                cell.onClick.Remove(OnClickStoryBntCancel);
                cell.onClick.Add(OnClickCMD);
                cell.onRollOver.Add(OnBntTouchBegin);
                cell.onRollOut.Add(OnBntTouchEnd);
            }
        }

        // Returns command cells beyond the last used index to the pool, the same trimming rule as
        // the NPC head list.
        if (Panel.m_cmdbnts.numChildren> index+1)
        {
            for (int i = Panel.m_cmdbnts.numChildren - 1; i > index; i--)
            {
                Panel.m_cmdbnts.RemoveChildToPoolAt(i);
            }
        }

        // index is reset so the magic or skill bar counts its own cells from zero.
        index = -1;
        Npc npc = thing as Npc;
        Panel.m_magicplane.visible = false;
        if (st == g_emSelectThingSort.Npc && thing.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple && !npc.IsVistor)
        {
            // Magic buttons are shown only when the NPC is out of combat, not under the thundering
            // flag, and knows at least one magic; otherwise the combat skill bar is considered
            // instead.
            if (npc.FightBody.IsFighting == false && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING) && npc.PropertyMgr.Practice.Magics.Count>0)
            {
                for (int i = 0; i < npc.PropertyMgr.Practice.Magics.Count; i++)
                {
                    string magic = npc.PropertyMgr.Practice.Magics[i];
                    NpcMagicBnt data = NpcMagicBnt.GetBntData(magic);
                    if (!data.IsVaild(thing, area))
                    {
                        continue;
                    }

                    index++;
                    UI_ThingMagicButton cell = null;
                    if (Panel.m_magicbnts.numChildren <= index)
                    {
                        cell = Panel.m_magicbnts.AddItemFromPool() as UI_ThingMagicButton;
                    }
                    else
                    {
                      cell = Panel.m_magicbnts.GetChildAt(index) as UI_ThingMagicButton;
                     }
                    data.index = i;
                    data.ThingSort = st;
                    bool select = data.IsActed(thing, area);
                    cell.title = (select ? "取消" : string.Empty) + data.Name;
                    cell.selected = select;
                    string tooltips = data.Desc;
                    MagicDef mgdef = PracticeMgr.Instance.GetMagicDef(magic);
                    string addTxt = string.Empty;
                    // Each resource cost line shows cost and current amount and turns red when the
                    // cost is higher. For example, a ling cost of 500 against 300 available prints
                    // red "灵气：500(300)". Remaining lifespan is MaxAge minus Age.
                    if (mgdef.CostLing > 0)
                    {
                        string txt = string.Format("\n灵气：{0:N0}({1:N0})", mgdef.CostLing, npc.LingV);
                        if (mgdef.CostLing > npc.LingV)
                        {
                            txt = "[color=#FF0000]" + txt + "[/color]";
                        }
                        addTxt += txt;
                    }

                    if (mgdef.CostAge > 0)
                    {
                        string txt = string.Format("\n寿元：{0:N0}({1:N0})", mgdef.CostAge, npc.MaxAge - npc.Age);
                        if (mgdef.CostAge > npc.MaxAge - npc.Age)
                        {
                            txt = "[color=#FF0000]" + txt + "[/color]";
                        }
                        addTxt += txt;
                    }

                    if (mgdef.CostGong>0)
                    {
                        string txt = string.Format("\n修为：{0:N0}({1:N0})", mgdef.CostGong, npc.PropertyMgr.Practice.StageValue);
                        if (mgdef.CostGong > npc.PropertyMgr.Practice.StageValue)
                        {
                            txt = "[color=#FF0000]" + txt + "[/color]";
                        }
                        addTxt += txt;
                    }

                    if (!string.IsNullOrEmpty(addTxt))
                    {
                        tooltips += "\n" + addTxt;
                    }

                    cell.tooltips = tooltips;
                    cell.icon = data.Icon;
                    cell.data = data;
                    cell.m_cd.fillAmount = 0;
                    cell.grayed = !data.IsEnable(thing, area);
                    // Clearing the click list before adding makes sure each rebuild leaves exactly
                    // one handler on the reused cell.
                    cell.onClick.Clear();
                    cell.onClick.Add((EventContext context) =>
                    {
                        UI_ThingMagicButton magicBnt = context.sender as UI_ThingMagicButton;
                        ThingUIActionBntBase bdata = magicBnt.data as ThingUIActionBntBase;
                        if (!bdata.IsEnable(thing, area))
                        {
                            return;
                        }

                        try
                        {
                            bdata.Act(thing, area);
                        }
                        catch (Exception e)
                        {
                            KLog.Err(e.ToString());
                        }

                        // After the action runs, the click is recorded for replay by selection
                        // type and index, even when the action threw and the exception was logged.
                        ReplayMgr.Instance.RecordCMD(new ReplayCommandThingBnt(thing, area, data.ThingSort, data.index, false));
                        if (bdata.Hide)
                        {
                            Hide();
                        }
                    });
                    cell.onRollOver.Add(OnBntTouchBegin);
                    cell.onRollOut.Add(OnBntTouchEnd);
                }

                if (index>=0)
                {
                    Panel.m_magicplane.visible = true;
                }
            }
            else
            {
                // While fighting or under the thundering flag, the bar lists combat skills
                // instead, skipping any whose definition has ShowInUI of 0 or less.
                if (npc.FightBody.IsFighting || npc.HasSpecialFlag(ObnoVo.g_emNpcSpecailFlag.FLAG_THUNDERING))
                {
                    if (npc.FightBody.Skills.Count>0)
                    {
                        foreach (var skill in npc.FightBody.Skills)
                        {
                            ObnoVo.Fight.FightSkillDef skilldef = ObnoVo.Fight.FightMgr.Instance.GetSkillDef(skill.Key);
                            if (skilldef.ShowInUI <= 0)
                            {
                                continue;
                            }

                            index++;
                            UI_ThingMagicButton cell = null;
                            if (Panel.m_magicbnts.numChildren <= index)
                            {
                                cell = Panel.m_magicbnts.AddItemFromPool() as UI_ThingMagicButton;
                            }
                            else
                            {
                                cell = Panel.m_magicbnts.GetChildAt(index) as UI_ThingMagicButton;
                            }

                            float coolTime = ObnoVo.Fight.FightMgr.Instance.GetSkillCD(skilldef, npc);
                            // The cooldown fill is 1 minus elapsed time over cooldown, measured
                            // against the skill's stored time value. For example, a stored time of
                            // 100, world time 103 and a cooldown of 10 give 1 - 0.3 = 0.7; it
                            // reaches 0 or below once the full cooldown has passed.
                            cell.m_cd.fillAmount = 1 - ((World.Instance.TolSecond - skill.Value) / coolTime);
                            cell.title = skilldef.DisplayName;
                            cell.tooltips = ObnoVo.Fight.FightDefine.GetSkillDesc(skilldef.Name, npc);
                            cell.icon = skilldef.GetIcon();
                            cell.onClick.Clear();
                            // The ling cost is scaled by the NPC's spell ling cost property; a
                            // base cost of 50 with a property of 0.2 needs 60 ling.
                            float lingcost = skilldef.LingCost * (1 + npc.GetProperty("NpcFight_SpellLingCostAddP"));
                            // A skill is clickable only when its cooldown is done, the NPC has
                            // enough ling and the same skill is neither waiting to cast nor
                            // casting. The continue skips the greying line below; every other case
                            // greys the cell with no click handler.
                            if (cell.m_cd.fillAmount <= 0 && lingcost <= npc.LingV)
                            {
                                if (npc.FightBody.WaitCast == null || npc.FightBody.WaitCast.Skill != skilldef.Name)
                                {
                                    if (npc.FightBody.Casting == null || npc.FightBody.Casting.Skill != skilldef.Name)
                                    {
                                        cell.onClick.Add(() =>
                                        {
                                            // Under the thundering flag a click casts the skill on
                                            // the NPC itself right away. Otherwise skills aimed at
                                            // a thing, a point or an area switch the UI to
                                            // individual command mode to choose a target, and any
                                            // other skill casts at once with no target.
                                            if (!npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING))
                                            {
                                                ObnoVo.Fight.FightDefine.SelectHelper h = ObnoVo.Fight.FightDefine.SelectHelpers[skilldef.SelectType];
                                                if (h.Type == ObnoVo.Fight.g_emFightSkillTargetType.Thing)
                                                {
                                                    UIMainMenuListDef_Data data = new UIMainMenuListDef_Data()
                                                    {
                                                        Icon = "res/ui/flag",
                                                    };
                                                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, new object[] { npc, g_emIndividualCommandType.CastSkill, skill.Key });
                                                }
                                                else if (h.Type == ObnoVo.Fight.g_emFightSkillTargetType.Point || h.Type ==  ObnoVo.Fight.g_emFightSkillTargetType.Area)
                                                {
                                                    UIMainMenuListDef_Data data = new UIMainMenuListDef_Data()
                                                    {
                                                        Icon = "res/ui/flag",
                                                    };
                                                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, new object[] { npc, g_emIndividualCommandType.CastSkill, skill.Key });
                                                }
                                                else
                                                {
                                                    npc.CastSkill(skilldef.Name, null, 0);
                                                }
                                            }
                                            else
                                            {
                                                npc.FightBody.CastSkill(skilldef.Name, npc, npc.Key);
                                            }
                                        });
                                        cell.grayed = false;
                                        continue;
                                    }
                                }
                                
                            }
                            cell.grayed = true;
                        }
                        if (index >= 0)
                        {
                            Panel.m_magicplane.visible = true;
                        }
                    }
                    else
                    {
                        Panel.m_magicplane.visible = false;
                    }
                }
                else
                {
                    Panel.m_magicplane.visible = false;
                }
            }

            // Trims unused magic or skill cells to the count built above; this runs for both the
            // magic branch and the combat branch.
            if (Panel.m_magicbnts.numChildren > index + 1)
            {
                for (int i = Panel.m_magicbnts.numChildren - 1; i > index; i--)
                {
                    Panel.m_magicbnts.RemoveChildToPoolAt(i);
                }
            }
        }
        else
        {
            Panel.m_magicplane.visible = false;
        }
    }

    /// <summary>
    /// Tooltip provider for the room feng shui icon. It returns null, which means no tooltip, in
    /// real mode, for non-room areas or when the room has no feng shui rank. Otherwise it lists, in
    /// order, the layout verdict, each room kind the room has, any feng shui leak, and each counted
    /// building in the room.
    /// </summary>
    private string GetRoomFengshui(GObject gobj,object obj)
    {
        if (World.Instance.IsRealMode)
        {
            return null;
        }

        if (area==null||area.def.Name!="Room")
        {
            return null;
        }

        AreaRoom room = area as AreaRoom;
        if (room.FengShui == g_emFengshuiRank.None)
        {
            return null;
        }

        string ret = string.Empty;

        ret += "风水详情:";
        float flag = GameDefine.GetValueByMap(GameDefine.LayoutValueLevel, room.LayoutValue);
        // The layout line is a green "+++" when the layout level mapped from LayoutValue is
        // positive, and a red "---" otherwise.
        ret += string.Format("\n[color=#{1}]{0}房间布局(拥挤程度)[/color]", flag >0 ? "+++" : "---", flag > 0 ? "009900" : "FF0000");
        // Room kinds are tested as bit flags against RoomKind. A kind found before any per-kind
        // results exist prints as red "---", so the dictionary is indexed only when it has
        // entries.
        foreach (var item in Enum.GetNames(typeof(g_emRoomKind)))
        {
            g_emRoomKind k = (g_emRoomKind)Enum.Parse(typeof(g_emRoomKind), item);
    
            if ((room.RoomKind & k) >0)
            {
                var b = GameDefine.m_RoomKindData[k];
                ret += string.Format( "\n[color=#{1}]{2}{0}[/color]" , b.Name, (room.RoomFengshuiRs.Count>0) ? DesColor[room.RoomFengshuiRs[k]] : "FF0000", room.RoomFengshuiRs.Count > 0 ? DesFlag[room.RoomFengshuiRs[k]] : "---");
            }
        }

        if (room.FengshuiOut)
        {
             ret += string.Format("\n[color=#FF0000]{0}风水外泄[/color]", "---");
        }

        foreach (Thing current in room.m_lisThingsInRoom)
        {
            if (current.ThingType != g_emThingType.Building)
            {
                continue;
            }

            // Buildings whose definition sets NoFengshui above 0 are left out of the tooltip.
            if (current.def.Building.NoFengshui>0)
            {
                continue;
            }

            BuildingThing building = current as BuildingThing;
            // Feng shui ranks up to 3 print green and higher ranks red, with the marker from
            // FlagTxt; rank 2 prints a green "++" and rank 5 a red "--".
            ret += string.Format("\n[color=#{1}]{2}{0}[/color]", building.GetName(), (int)building.FengShui <=3? "009900" : "FF0000", FlagTxt[(int)building.FengShui]);
        }
        return ret;
    }


    /// <summary>
    /// Picks the area page: rooms use the room page and every other area name uses the area page.
    /// The rename button is shown only for rooms, storage and the two plant area kinds. Each of
    /// these gets a default title when its own name is empty.
    /// </summary>
    private void ShowArea()
    {  
        if (area.def.Name=="Room")
        {
            Panel.m_Mode.SetSelectedPage("room");             
        }else if(area.def.Name == "Storage")
        {
            Panel.m_Mode.SetSelectedPage("area");
        }
        else if (area.def.Name == "Area")
        {
            Panel.m_Mode.SetSelectedPage("area");
        }
        else if (area.def.Name=="Mine")
        {
            Panel.m_Mode.SetSelectedPage("area");
        }
        else
        {
            Panel.m_Mode.SetSelectedPage("area");
        }
        Panel.m_RoomFengshuiGroup.visible = false;
        Panel.m_n60.visible = false;
        if (area.def.Name == "Room")
        {
            Panel.m_n60.visible = true;
            if (string.IsNullOrEmpty(area.Name))
            {
                Panel.m_n12.text = "房间";
            }
            else
            {
                Panel.m_n12.text = area.Name;
            }
            // The room title ends with its cell count, so a named room of 12 cells reads "Name
            // (12格)".
            Panel.m_n12.text += string.Format ("  ({0}格)",area.m_lisGrids.Count);
            var s = area as AreaRoom;
            if (s.m_lisOwner.Count > 0)
            {
                string txt = string.Empty;
                for (int i = 0; i < s.m_lisOwner.Count; i++)
                {
                    txt += "\n" + s.m_lisOwner[i].Name;
                }
                Panel.m_n35.text = string.Format("拥有者:{0}", txt);
                Panel.m_ExInfo.selectedIndex = 1;
            }
            else
            {
                Panel.m_ExInfo.selectedIndex = 0;
            }

            // The feng shui group is shown only when feng shui is on for the world; the detailed
            // text is built lazily by GetRoomFengshui when the tooltip opens.
            if (World.Instance.Fengshui)
            {
                Panel.m_Roomfengshui.m_Fs.selectedIndex = (int)s.FengShui;
                Panel.m_RoomFengshuiGroup.visible = true; 
                Panel.m_n130.SetTooltip(GetRoomFengshui,null);
            }

            Panel.m_n109.title = string.Format("{0:N1}℃", s.Temperature);
            Panel.m_n109.tooltips = "房间温度\n室内的当前温度";


            Panel.m_n114.title = string.Format("{0}", GameDefine.GetValueByMap( GameDefine.LayoutValueDesc, s.LayoutValue));
            Panel.m_n114.tooltips = "房间布局\n房间内家具摆放拥挤或空旷程度。";

            Panel.m_n110.title = string.Format("{0}", GameDefine.GetValueByMap(GameDefine.ImpressionValueDesc,s.ImpressionValue));
            Panel.m_n110.tooltips = "房间影响\n房屋内家具设施的品阶高低。";

            Panel.m_n112.title = string.Format("{0}", GameDefine.GetValueByMap(GameDefine.BeautyValueDesc , s.BeautyValue));
            Panel.m_n112.tooltips = "房间美观\n房间内的美观程度。";
        }
        else if (area.def.Name=="Storage")
        {
            Panel.m_n60.visible = true;
            if (string.IsNullOrEmpty(area.Name))
            {
                Panel.m_n12.text = "储存区";
            }
            else
            {
                Panel.m_n12.text = area.Name;
            }           
        }
        else if (area.def.Name == "Plant"|| area.def.Name=="DisciplePlant")
        {
            Panel.m_n60.visible = true;
            if (string.IsNullOrEmpty(area.Name))
            {
                Panel.m_n12.text = "种植区";
            }
            else
            {
                Panel.m_n12.text = area.Name;
            }           
        }
    }

    /// <summary>
    /// Fills the wild NPC page: health bar, a status line and buffs. The status line follows the
    /// same order as ShowNpc: death, then current job, then abnormal health, then idle.
    /// </summary>
    private void ShowWildNpc()
    {
        Npc npc = thing as Npc;
        Panel.m_Hp.value = npc.HealthValue * 100;
        Panel.m_Mode.SetSelectedPage("wildnpc");
        if (npc.IsDeath)
        {
            if (npc.IsCorpse)
            {
                Panel.m_count.text = string.Format("尸体({0:N0}秒)", npc.CorpseTime);
            }
            else
            {
                Panel.m_count.text = string.Format("弥留({0:N0}秒)", npc.CorpseTime);
            }
        }
        else if (npc.JobEngine.CurJob!= null)
        {
            Panel.m_count.text = npc.JobEngine.CurJob.GetDesc();
        }else if (npc.HealthState != g_emNpcHealthState.Normal)
        {
            string addName = string.Empty;
            if (npc.IsSleeping)
            {
                addName = "(睡觉)";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Downed))
            {
                addName += "倒地 ";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Coma))
            {
                addName += "昏迷 ";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Dying))
            {
                addName += "濒死";
            }
            Panel.m_count.text = addName;
        }
        else
        {
            Panel.m_count.text = "(发呆)";
        }

        UpdateBuff();
    }

    /// <summary>
    /// Shows golden core progress. The level comes from mapping v through GoldDanLevel. The bar is
    /// placed between the GoldDanValue entries at level - 1 and level - 2, with the lower index
    /// held at 0, and the raw value is printed beside it.
    /// </summary>
    void UpdateGold(float v)
    {
        Panel.m_NpcProgress.visible = true;
        int level = (int)GameDefine.GetValueByMap(GameDefine.GoldDanLevel, v); //等级
        Panel.m_NpcProgressName.text = string.Format("{0}品金丹", GameUlt.Num2Chinese(level));
        float max = GameDefine.GoldDanValue[level - 1];
        float min = GameDefine.GoldDanValue[Mathf.Max(0, level - 2)];


        Panel.m_NpcProgressBar.value = (v - max) / (min - max) * 100;
        Panel.m_NpcProgressValue.text = string.Format("{0:N0}", v);
    }

    /// <summary>
    /// Shows tribulation cloud ling for the NPC's cloud magic treasure, if one exists. While
    /// waitcloud is counting down, the value grows toward CloudDamage; for example, 30 left of 120
    /// gives 0.75 of CloudDamage. After that the treasure's own Ling is shown.
    /// </summary>
    void UpdateCloud(ToilBrokenNeck toil)
    {
        Npc n = thing as Npc;
        ObnoVo.Fight.FabaoBase jie = ObnoVo.Fight.FightMgr.Instance.FabaoMgr.GetFaBao(n.PropertyMgr.Practice.JieCloudID);
        if (jie != null)
        {
            Panel.m_NpcProgress.visible = true;
            Panel.m_NpcProgressName.text = "劫云灵气";
            float v = 0;
            if (toil.waitcloud >0)
            {
                v = (1- toil.waitcloud/ toil.waitcloudMax) * jie.CloudDamage;
            }else
            {
                v = jie.Ling;
            }

            Panel.m_NpcProgressBar.value = v / jie.CloudDamage * 100;
            Panel.m_NpcProgressValue.text = string.Format("{0:F0}", v);
        }
    }

    /// <summary>
    /// Lazy tooltip for the attack button. It is built when shown, so it reflects the mode right
    /// after a right-click toggle; it returns null, meaning no tooltip, when no NPC is selected.
    /// </summary>
    private string GetAtkTip(GObject gobj, object obj)
    {
       Npc npc = thing as Npc;
        if (npc == null)
        {
            return null; ;
        }
        return string.Format("{0}\n选择一个目标，对其发起攻击。(快捷键：~)\n[color=#D06508]右击可改变模式[/color]", npc.AtkMode==0? "[击败模式]" : "[color=#FF0000][击杀模式][/color]");
    }

    private string GetDefTip(GObject gobj, object obj)
    {
        Npc npc = thing as Npc;
        if (npc == null)
        {
            return null; ;
        }
        return string.Format("{0}\n防御及保护，开启后会自动反击发起攻击的敌人\n[color=#D06508]点击可改变模式[/color]", npc.DefMode == 0 ? "[关闭]" : "[color=#009900][打开][/color]");
    }

    /// <summary>
    /// Lazy tooltip naming the current target mode from Targettxt.
    /// </summary>
    private string GetTargetTip(GObject gobj, object obj)
    {
        Npc npc = thing as Npc;
        if (npc == null)
        {
            return null; ;
        }
        return string.Format("[{0}]\n自动攻击目标\n[color=#D06508]点击可改变模式[/color]",Targettxt[npc.TargetMode]);
    }

    /// <summary>
    /// Fills the single-NPC page and runs every frame while the NPC is selected. It sets combat
    /// button visibility and modes, any breakthrough progress, magic treasure ling, which info tabs
    /// exist, attack and retreat availability, the page variant, the status line, practice and need
    /// bars, mood and buffs.
    /// </summary>
    private void ShowNpc()
    {      
        Npc npc = thing as Npc;
        if (npc == null)
        {
            return;
        }

        if (npc.IsPlayerThing)
        {
            // The hot point is added only when the shown NPC changes, because ShowNpc repeats on
            // every frame.
            if (lastnpc != npc)
            {
                NpcMgr.Instance.AddNpcHotPoint(npc.ID, 5);
                lastnpc = npc;
            }
            UILogicMgr.Instance.ShowMiniHelp(1, true);
        }
        Panel.m_def.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_target.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_target.grayed = !npc.IsDisciple;
        Panel.m_atk.m_AtkMode.selectedIndex = npc.AtkMode;
        Panel.m_def.m_DefMode.selectedIndex = npc.DefMode;
        // The target mode page index is the mode plus one.
        Panel.m_target.m_Mode.selectedIndex = npc.TargetMode + 1;

        Panel.m_atk.SetTooltip(GetAtkTip);
        Panel.m_def.SetTooltip(GetDefTip);
        Panel.m_target.SetTooltip(GetTargetTip);


        Panel.m_NpcProgress.visible = false;
        Panel.m_n60.visible = npc.IsPlayerThing;
        Panel.m_atkleave.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_atk.visible = npc.IsPlayerThing && !npc.IsVistor;

        ObnoVo. JobBase job = npc.JobEngine.CurJob;
        if (job!=null)
        {
            ToilBase cur = job.GetCurToil();
            if (cur != null)
            {
                // Breakthrough progress is shown only while the current job is JobBrokenNeck on a
                // ToilBrokenNeck step: golden core necks show core value, and God or Thunder necks
                // show cloud ling.
                if (job is JobBrokenNeck && cur is ToilBrokenNeck)
                {
                    ToilBrokenNeck toil = cur as ToilBrokenNeck;
                    var s = npc.PropertyMgr.Practice.CurNeck;
                    if (s.Kind == g_emGongBottleNeckType.Gold)
                    {
                        UpdateGold(toil.gold);
                    }
                    else if (s.Kind == g_emGongBottleNeckType.God || s.Kind == g_emGongBottleNeckType.Thunder)
                    {
                        UpdateCloud(toil);
                    }                  
                }
            }
        }

        ////////////////////法宝
        ItemThing ithing = npc.GetEquip(g_emEquipType.AtkFabao);//是否装备了攻击法宝
        // With an attack magic treasure equipped, its bar shows current ling as a percentage of
        // MaxLing, so 300 of 1200 fills 25.
        if (ithing != null)
        {
            float v = ithing.MaxLing;
            Panel.m_fabaoLing.value = (ithing.LingV / v) * 100;
            Panel.m_fabao.visible = true;
            Panel.m_fabaoLing.tooltips = string.Format("法宝灵气值：{0:N0}/{1:N0}\n法宝在空闲时，或灵气耗完后会从角色身上吸取灵气。", ithing.LingV, v);
        }
        else
        {
            Panel.m_fabao.visible = false;
        }

        // Info tabs depend on race and kind: Info and Equpt only for the Wisdom race, Mood also
        // excludes puppets and zombies, Health always shows, and Parctice needs a player-owned
        // thing or a disciple that is neither puppet nor zombie.
        foreach (UI_Button_NpcData child in Panel.m_NpcInfoBnts.GetChildren())
        {
            switch (child.name)
            {
                case "Info":
                    child.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
                    continue;
                case "Equpt":
                    child.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
                    continue;
                case "Mood":
                    child.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom && !npc.IsPuppet && !npc.IsZombie;
                    continue;
                case "Health":  
                    child.visible = true;
                    continue;
                case "Parctice":
                    child.visible = (npc.IsPlayerThing || npc.IsDisciple) && !npc.IsPuppet && !npc.IsZombie;
                    child.m_plus.visible = npc.PropertyMgr.Practice.TreeActived && !npc.IsPuppet && !npc.IsZombie;  
                    continue;
                default:
                    continue;

            }           
        }
        // Attack shows only for a player-owned, living, valid NPC in normal health without the
        // no-fight flag; this assignment overrides the visibility set earlier in the method.
        bool atkable = true;
        if (npc.HealthState != g_emNpcHealthState.Normal || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOFIGHT))
        {
            atkable = false;
        }
        else
        {
            atkable = npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
        }
        Panel.m_atk.visible = atkable;

        // Retreat is enabled only for a player-owned, living, valid NPC in normal health that is
        // fighting and whose fight can be stopped; otherwise it stays visible but greyed.
        bool atkleaveable = true;
        if (npc.HealthState != g_emNpcHealthState.Normal)
        {
            atkleaveable = false;
        }
        else
        {
            atkleaveable = npc.IsPlayerThing && !npc.IsDeath && npc.IsValid && npc.FightBody.IsFighting && !npc.FightBody.CantStop;
        }
        Panel.m_atkleave.grayed = !atkleaveable;

        Panel.m_Hp.value = npc.HealthValue * 100;

        // Page choice: a disciple that is not a puppet gets the disciple page, puppets and zombies
        // get the puppet page, and everyone else gets the plain NPC page.
        if (npc.IsDisciple&&!npc.IsPuppet)
        {
            Panel.m_Mode.SetSelectedPage("Dnpc");
        }else if(npc.IsPuppet|| npc.IsZombie)
        {
            Panel.m_Mode.SetSelectedPage("puppet");
        }else
        {
            Panel.m_Mode.SetSelectedPage("npc");
        }
        Panel.m_lvl.text = GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel];
        GongStage stage = npc.PropertyMgr.Practice.CurStage;
        Panel.m_lvl.tooltips = string.Format("道行:{0}\n{1}", npc.PropertyMgr.Practice.DaoHang, stage != null ? stage.DisplayName : null);

        // Status line order: death first, with corpse or dying and the corpse timer, then the
        // current job, then abnormal health flags joined, and an idle text when none apply.
        if (npc.IsDeath)
        {
            if (npc.IsCorpse)
            {
                Panel.m_count.text = string.Format("尸体({0:N0}秒)", npc.CorpseTime);
            }
            else
            {
                Panel.m_count.text = string.Format("弥留({0:N0}秒)", npc.CorpseTime);
            }
        } 
        else if (npc.JobEngine.CurJob != null)
        {
            Panel.m_count.text = npc.JobEngine.CurJob.GetDesc();
        }
        else if (npc.HealthState != g_emNpcHealthState.Normal)
        {
            string addName = string.Empty;
            if (npc.IsSleeping)
            {
                addName = "(睡觉)";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Downed))
            {
                addName += "倒地 ";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Coma))
            {
                addName += "昏迷 ";
            }
            if (npc.CheckHealthState(g_emNpcHealthState.Dying))
            {
                addName += "濒死";
            }
            Panel.m_count.text = addName;
        }
        else
        {
            Panel.m_count.text = "(发呆)";
        }
        // Living disciples show mind state, practice mode and ling. Everyone else shows the
        // foundation bar instead when player-owned and practice is on at the school.
        if (npc.Rank == g_emNpcRank.Disciple && !npc.IsDeath)
        {
            Panel.m_MindState.visible = true;
            
            Panel.m_n39.value = npc.Needs.GetNeedValue(g_emNeedType.MindState);
            int mindlvl = npc.Needs.GetNeedLevel(g_emNeedType.MindState);

            Panel.m_n39.tooltips = string.Format("心境:{0:N0} ({1})\n心境会大幅度影响修炼相关行为的效率和成功率。", Panel.m_n39.value, GameDefine.MindState2Txt[mindlvl]);
            Panel.m_n47.selectedIndex = (int)npc.PropertyMgr.Practice.PracticeMode;
            float m_lingMax = npc.MaxLing;
            Panel.m_lingvalue.max = m_lingMax;
            Panel.m_lingvalue.value = npc.LingV;
            Panel.m_n102.text = string.Format("+{0:N2}/秒", npc.DynamicLing);
            Panel.m_lingvalue.tooltips = string.Format("灵气:{0:N0}/{1:N0}\n灵气是施展内门行为的基础资源。\n角色会从环境中吸取灵气", npc.LingV, m_lingMax);
        }
        else
        {
            Panel.m_MindState.visible = false;
            if (npc.IsPlayerThing && SchoolMgr.Instance.Practice)
            {
                Panel.m_zhuji.visible = true;            
                // The foundation value is shown against a fixed 25000, so 12500 fills 50 and the
                // tooltip reads 12500/25000 (50%).
                Panel.m_zhuji.value = npc.PropertyMgr.Practice.ZhuJiValue / 25000.0f * 100;
                Panel.m_zhuji.tooltips = string.Format("筑基值:{0:F0}/{1:F0} ({2:F0}%)", npc.PropertyMgr.Practice.ZhuJiValue, 25000.0f, Panel.m_zhuji.value);
            }
            else
            {
                Panel.m_zhuji.visible = false;
            }
        }
        if (npc.IsPlayerThing && !npc.IsVistor)
        {
            Panel.m_pra.visible = true;
        }
        else
        {
            Panel.m_pra.visible = false;
        }  

        // Need bars 1 to 5 match g_emNeedType values 1 to 5 and the first five children of the
        // skill list. The fifth bar is only for disciples. Animals also hide bars 2, 4 and 5. Bars
        // 1 and 2 are capped at 100 and the fifth bar uses a maximum of 999.
        string[] findtyp = new string[] { "食物", "饮水", "精力", "娱乐", "精元" };
        int maxfind = 5;
        for (int i = 1; i <= maxfind; i++)
        {
            UI_SkillProgressBar bar = Panel.m_npcjineng.GetChildAt(i - 1) as UI_SkillProgressBar;
            if (i == 5 && npc.Rank != g_emNpcRank.Disciple)
            {
                bar.visible = false;
            }
            else
            {
                if (npc.Race.RaceType == g_emNpcRaceType.Animal)
                {
                    if (i == 2 || i >= 4)
                    {
                        bar.visible = false;
                        continue;
                    }
                }

                bar.visible = true;
                float v = npc.Needs.GetNeedValue((g_emNeedType)i);
                if (i == 1 || i == 2)
                {
                    v = Mathf.Min(100, v);
                }

                bar.value = v;
                bar.m_level.text = string.Format("{0:N0}", bar.value);
                bar.m_text.text = findtyp[i - 1];
                bar.tooltips = string.Format("{0}:{1:N0}", findtyp[i - 1], bar.value);
                if (i == maxfind)
                {
                    bar.max = 999f;
                }
            }
        }
        Panel.m_n28.value = npc.PropertyMgr.MoodData.RealMoodValue;
        Panel.m_n28.m_Flag.value = npc.PropertyMgr.MoodData.CurMoodValue;
        Panel.m_n28.tooltips = string.Format("情绪:{0:N0}\n外门弟子情绪低于30会发生怠工。\n内门弟子的情绪太差则会影响到心境的变化甚至发生入魔", npc.PropertyMgr.MoodData.RealMoodValue, npc.PropertyMgr.MoodData.CurMoodValue);
        // The mood trend page is 1 when the current mood is below the real value, 0 when equal and
        // 2 when above.
        if (npc.PropertyMgr.MoodData.CurMoodValue < npc.PropertyMgr.MoodData.RealMoodValue)
        {
            Panel.m_n28.m_Dir.selectedIndex = 1;
        }
        else if (npc.PropertyMgr.MoodData.CurMoodValue == npc.PropertyMgr.MoodData.RealMoodValue)
        {
            Panel.m_n28.m_Dir.selectedIndex = 0;
        }
        else
        {
            Panel.m_n28.m_Dir.selectedIndex = 2;
        }
        UpdateBuff();
    }

    /// <summary>
    /// Rebuilds the buff icons from the NPC's modifiers, skipping invalid ones and, unless the
    /// show-all option is on, those whose definition does not display. Cells are reused by position
    /// and surplus cells go back to the pool.
    /// </summary>
    private void UpdateBuff()
    {
        Npc npc = thing as Npc;
        List<ObnoVo.Modifier.ModifierBase> lis = npc.PropertyMgr.m_lisModifiers;
        int index = -1;
        for (int i = 0; i < lis.Count; i++)
        {
            ObnoVo.Modifier.ModifierBase d = lis[i];
            if (!d.IsVaild)
            {
                continue;
            }
            if (d.def.Display <= 0 && !GameMain.Instance.ShowAllBuff)
            {
                continue;
            }


            index++;
            UI_bufficon cell = null;
            if (Panel.m_buffs.numChildren <= index)
            {
                cell = Panel.m_buffs.AddItemFromPool() as UI_bufficon;
            }
            else
            {
                cell = Panel.m_buffs.GetChildAt(index) as UI_bufficon;
            }

            // The duration vector's x is the fraction used and y the total length. A negative y
            // leaves out the remaining-time line. Otherwise remaining is (1 - x) * y, so x 0.25
            // and y 400 leave 300. The dial fills with 1 - x.
            Vector2 du = d.GetCurDuration();
            if (du.y >= 0)
            {
                cell.tooltips = string.Format("{2}\n {0}\n剩余:{1}", d.GetDesc(), GameDefine.Time2String(Mathf.Max(0, (1 - du.x) * du.y)), d.GetName());
            }
            else
            {
                cell.tooltips = string.Format("{1}\n {0}", d.GetDesc(), d.GetName());
            }

            cell.m_n59.fillAmount = 1 - du.x;
            // The icon title is the first character of the modifier name, and a stack count
            // appears only above 1.
            cell.title = d.GetName().Substring(0, 1);
            if (d.Stack > 1)
            {
                cell.m_n62.text = d.Stack.ToString();
            }
            else
            {
                cell.m_n62.text = string.Empty;
            }

        }
        if (Panel.m_buffs.numChildren > index + 1)
        {
            for (int i = Panel.m_buffs.numChildren - 1; i > index; i--)
            {
                Panel.m_buffs.RemoveChildToPoolAt(i);
            }
        }
    }

    /// <summary>
    /// Fills the item page with health percentage, priority, count and label name. Only equipment
    /// can be renamed.
    /// </summary>
    private void ShowItem()
    {
        UILogicMgr.Instance.ShowMiniHelp(4, true);
        Panel.m_Hp.value = (thing.Hp / thing.MaxHp) * 100;

        Panel.m_Priority.selectedIndex = thing.Priority;

        Panel.m_Mode.SetSelectedPage("item");
        Panel.m_n60.visible = false;
        ItemThing item = thing as ItemThing;
        if (item.def.Item.Kind== g_emItemKind.Equipment)
        {
            Panel.m_n60.visible = true;
        }

        if (item != null)
        {
            Panel.m_count.text = string.Format("x{0} [{1}]", item.Count, GameDefine.GetItemLalbeName(thing.def.Item.Lable));
        }


        // An item whose thing type is NPC is titled as that NPC's corpse.
        if (thing.ThingType == g_emThingType.Npc)
        {
            Panel.m_n12.text = thing.GetName() + "的尸体";
        }
    }

    /// <summary>
    /// Handler for bag updates; it refreshes the waiting-materials text only when the shown thing
    /// is a building.
    /// </summary>
    private void OnBagUpdateData(Thing t, params object[] objs)
    {
        if (thing==null||t!=thing)
        {
            return;
        }

        if (thing.ThingType==g_emThingType.Building)
        {
            UpdateBuildingNeed(thing as BuildingThing);
        }
    }
    /// <summary>
    /// Builds the building's extra info text. It lists each pending material request, skipping
    /// disabled commands, and adds a warning line when the work position is blocked. An empty
    /// result selects the plain extra-info page.
    /// </summary>
    private void UpdateBuildingNeed(BuildingThing building)
    {
        string v = null;
        if (building.Bag.m_lisGetingList.Count > 0)
        {
            v = "等待物品:\n";
            bool has = false;
            bool hasError = false;
            foreach (var s in building.Bag.m_lisGetingList)
            {
                CommandBagBegItem cmd = s.cmd;
                if (cmd != null && cmd.ActDisable)
                {
                    continue;
                }
                has = true; 
                if (!string.IsNullOrEmpty(s.name))
                {
                    ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, s.name);

                    bool has1 = cmd != null && cmd.HaveLocked;
                    // A named request prints the requested count, the warehouse stock and a
                    // hauling tag. When nothing is being hauled and stock is short, for example 1
                    // in stock against 3 needed, the line is coloured red.
                    string itemName = string.Format("x{1} {0} ({2}) {3}\n", def.ThingName, s.locktool.LockCount, World.Instance.Warehouse.GetItemCount(s.name), has1 ? "搬运中" : string.Empty);
                    if (!has1)
                    {
                        int hasnum = World.Instance.Warehouse.GetItemCount(def.Name);
                        if (hasnum < s.locktool.LockCount)
                        {                           
                            itemName =  GameDefine.BindUBBColor(UnityEngine.Color.red, itemName);            
                        }
                    }

                    v += itemName;
                }
                else if (s.lables != null)
                {
                    if (cmd != null && cmd.WorkParam2 != null)
                    {
                        ItemThing it = s.cmd.WorkParam2 as ItemThing;
                        v += string.Format("x{0} {1} ({3}) {2}\n", s.locktool.LockCount, it.def.ThingName, cmd.HaveLocked ? "搬运中" : string.Empty, World.Instance.Warehouse.GetItemCount(it.def.Name));
                    }
                    else
                    {
                        string Txts = string.Empty;
                        if (s.restricts !=null)
                        {
                            foreach (var ss in s.restricts)
                            {
                                ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, ss);

                                Txts += def.ThingName+" ";
                            }
                        }
                        else
                        {
                            bool has1 = World.Instance.Warehouse.CheckLableCount(s.lables, s.count);
                            foreach (var ss in s.lables)
                            {
                                Txts += GameDefine.GetItemLalbeName(ss) + " 或 ";
                            }
                            // Cuts the last two characters, the final "或" and its trailing space,
                            // so the list does not end on the connector.
                            Txts = Txts.Substring(0, Txts.Length - 2);

                            if (!has1)
                            {
                                Txts = string.Format("[color=#ff0000]{0}[/color]", Txts);
                            }
                        }
                          


                        if (cmd != null && cmd.HaveLocked)
                        {
                            v += string.Format("{0} 搬运中\n", Txts);
                        }
                        else
                        {
                            v += string.Format("{0}\n", Txts);
                            // A label request that nothing is hauling marks an error, which
                            // attaches the GetTip stock breakdown to the info text.
                            hasError = true;
                        }             
                    }
                }
            }

            if (has)
            {
                Panel.m_ExInfo.selectedIndex = 1;
                if (hasError)
                {
                    Panel.m_n35.SetTooltip(GetTip, building);
                }
                else
                {
                    Panel.m_n35.SetTooltip(null);
                }
            }
            else
            {
                v = null;
                Panel.m_ExInfo.selectedIndex = 0;
            }
        }
        if (!building.CheckWorkSpaceOK())
        {
            Panel.m_ExInfo.selectedIndex = 1;
            v = "[color=#FF0000]工作位被阻挡[/color]\n"+v;
        }
        Panel.m_ExInfo.selectedIndex = string.IsNullOrEmpty(v) ? 0 : 1;
        Panel.m_n35.text = v;
    }

    /// <summary>
    /// Tooltip listing, for each active label request, every candidate item as "[name] :
    /// need/stock", with the stock in red when short; for example, need 5 and stock 2 shows a red
    /// 2. It falls back to a no-suitable-materials text when nothing was listed.
    /// </summary>
    private string GetTip(GObject gobj ,object obj)
    {
        string v1 = null;
        BuildingThing building = obj as BuildingThing;

        if (building.Bag.m_lisGetingList.Count > 0)
        {
            foreach (var s in building.Bag.m_lisGetingList)
            {
                CommandBagBegItem cmd = s.cmd;
                if (cmd != null && cmd.ActDisable)
                {
                    continue;
                }
                if (s.lables != null)
                {
                    List<WorldWarehouse.LableCountData> liss = World.Instance.Warehouse.GetLableCount(s.lables , s.count);
                    if (liss != null && liss.Count > 0)
                    {
                        foreach (var dd in liss)
                        {
                            ThingDef def2 = ThingMgr.Instance.GetDef(g_emThingType.Item, dd.name);
                            if (dd.count < dd.need)
                            {                           
                                    v1 += string.Format("[{0}] : {2}/[color=#ff0000]{1}[/color]\n", def2.ThingName, dd.count,dd.need);     
                            }else
                            {
                                v1 += string.Format("[{0}] : {2}/{1}\n", def2.ThingName, dd.count, dd.need);
                            }                    
                        }
                    }
                }
            }            
        }

        if (v1==null)
        {
            v1 = "无合适材料";
        }

        return v1;
    }

    /// <summary>
    /// Fills the building page. ShowBuilding runs every frame, so the permission handler is cleared
    /// before it is added. Health shows for buildings at or past the Actived state and build
    /// progress before that, which relies on the enum order. The production page is used only when
    /// an active production machine has queued items.
    /// </summary>
    private void ShowBuilding()
    {
        BuildingThing building = (BuildingThing)thing;
        Panel.m_Priority.selectedIndex = building.Priority;
        // Permission control is hidden for virtual buildings, doors, beds and buildings that are
        // not work buildings.
        if (building.def.Building.IsVirtualBuilding > 0 || building.def.Building.IsDoor > 0 || building.def.Building.IsBed > 0 || !building.IsWorkBuilding())
        {
            Panel.m_Permission.visible = false;
        }
        else
        {
            Panel.m_Permission.visible = true;
            Panel.m_Permission.selectedIndex = (int)building.Permission;
            Panel.m_Permission.onChanged.Clear();
            Panel.m_Permission.onChanged.Add(() =>
            {
                building.Permission = (g_emBuildingPermission)Panel.m_Permission.selectedIndex;
            });
        }
        string buildup = string.Empty;
        if (World.Instance.Fengshui)
        {
            Panel.m_fengshui.m_Fs.selectedIndex = (int)building.FengShui;
            Panel.m_fengshui.visible = true;
            Panel.m_fengshui.tooltips = GameDefine.FengshuiTxts[building.FengShui];
        }

        switch (building.BuildingState)
        {
            case g_emBuildingState.Stoped:
                buildup = "(停止工作)";
                break;
            case g_emBuildingState.Building:
                buildup = "(建造中)";
                break;
            case g_emBuildingState.WaitBuild:
                buildup = "(等待建造)";
                break;
            case g_emBuildingState.WaitingMats:
                buildup = "(缺乏建造材料)";
                break;
            case g_emBuildingState.WaitMats:
                buildup = "(等待建造材料)";
                break;
            case g_emBuildingState.WaitMove:
                buildup = "(等待被移动)";
                break;
            case g_emBuildingState.WaitMoveHere:
                buildup = "(等待安装)";
                break;
            case g_emBuildingState.Working:
                buildup = "(正常工作)";
                break;
        }

        if (building.BuildingState >= g_emBuildingState.Actived)
        {
            Panel.m_Hp.value = (building.Hp / building.MaxHp) * 100;
        }
        else
        {
            Panel.m_Hp.value = building.BuildPercentage * 100;
        }

        UpdateBuildingNeed(building);

        if (building.ProduceMachine != null && building.BuildingState >= g_emBuildingState.Actived && building.ProduceMachine.m_lisProduceList.Count > 0)
        {
            Panel.m_Mode.SetSelectedPage("buildingWithProduce");
            ProduceList.SetBuilding(building);
        }
        else
        {
            Panel.m_Mode.SetSelectedPage("building");
        }
        Panel.m_count.text = buildup;
        // Owner names and, for a working building tagged Zhen, the count of stored magic
        // treasures, switch the extra-info page on; the Zhen text replaces the owner text when
        // both apply.
        if (building.Owners != null && building.Owners.Count > 0)
        {
            string txt = string.Empty;
            for (int i = 0; i < building.Owners.Count; i++)
            {
                txt += "\n" + building.Owners[i].Name;
            }
            Panel.m_n35.text = string.Format("拥有者:{0}", txt);
            Panel.m_ExInfo.selectedIndex = 1;
        }

        if (building.TagData.CheckTag("Zhen") > 0  && building.BuildingState== g_emBuildingState.Working)
        {
            Panel.m_ExInfo.selectedIndex = 1;
            Panel.m_n35.text = string.Format("法宝:{0}件", building.Bag.m_lisItems.Count);
        }
    }

    /// <summary>
    /// Fills the plant page. Mine-kind plants show no state. Other plants show a state label only
    /// while growing is enabled, and states not listed get an empty label.
    /// </summary>
    private void ShowPlant()
    {
        UILogicMgr.Instance.ShowMiniHelp(4, true);
        PlantThing plant = (PlantThing)thing;
        Panel.m_Priority.selectedIndex = plant.Priority;
        Panel.m_Mode.SetSelectedPage("plant");
        Panel.m_Hp.value = (plant.Hp / plant.MaxHp) * 100;
        if (plant.def.Plant.Kind== g_emPlantKind.Mine)
        {
            Panel.m_count.text = string.Empty;
        }
        else
        {
            string buildup = string.Empty;
            if (plant.GrowDisable == false)
            {
                switch (plant.PlantState)
                {
                    case g_emPlantState.Growing:
                        buildup = "(成长中)";
                        break;
                    case g_emPlantState.HarvestedDie:
                        buildup = "(被收获)";
                        break;
                    case g_emPlantState.Riped:
                        buildup = "(已成熟)";
                        break;
                    case g_emPlantState.Riping:
                        buildup = "(成熟中)";
                        break;
                    case g_emPlantState.Wither:
                        buildup = "(凋谢中)";
                        break;
                    case g_emPlantState.FireDie:
                        buildup = "(被烧毁)";
                        break;
                }
            }

            Panel.m_count.text = buildup;
        }
    }

    public override void OnShow(object[] objs = null)
    {
    }

    /// <summary>
    /// Hot keys act only while the panel is visible and an NPC or a group is selected. In group
    /// mode, backquote attacks and Control with backquote retreats. For a single NPC, C, F, H, X
    /// and Z open info tabs by child position 0 to 4, Control with backquote retreats and backquote
    /// attacks. A button fires only if it is visible.
    /// </summary>
    void OnHotKey(Thing t, params object[] objs)
    {
        if (!Panel.visible)
        {
            return;
        }

        if (thing == null|| thing.ThingType!=g_emThingType.Npc)
        {
            if (things == null||things.Count==0)
            {
                return;
            }
        }


        GButton button = null;
        if (Panel.m_Mode.selectedIndex == 10)
        {
            if (UnityEngine.Input.GetKey(KeyCode.LeftControl))
            {
                if (UnityEngine.Input.GetKey(KeyCode.BackQuote))
                {
                    button = Panel.m_atkleave;
                }
            }
            else
            {
                if (UnityEngine.Input.GetKey(KeyCode.BackQuote))
                {
                    button = Panel.m_atk;
                }
            }
        }
        else if (UnityEngine.Input.GetKey(KeyCode.LeftControl))
        {
            if (UnityEngine.Input.GetKey(KeyCode.BackQuote))
            {
                button = Panel.m_atkleave;
            }
        }
        else
        {
            if (UnityEngine.Input.GetKey(KeyCode.C))
            {
                button = Panel.m_NpcInfoBnts.GetChildAt(0) as GButton;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.F))
            {
                button = Panel.m_NpcInfoBnts.GetChildAt(1) as GButton;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.H))
            {
                button = Panel.m_NpcInfoBnts.GetChildAt(2) as GButton;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.X))
            {
                button = Panel.m_NpcInfoBnts.GetChildAt(3) as GButton;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.Z))
            {
                button = Panel.m_NpcInfoBnts.GetChildAt(4) as GButton;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.BackQuote))
            {
                button = Panel.m_atk;
            }
        }


        if (button != null  && button.visible )
        {
            // FireClick gives the button's pressed feedback and onClick.Call runs the handlers, so
            // the hot key behaves like a real click.
            button.FireClick(true);
            button.onClick.Call();
        }
    }

    /// <summary>
    /// Clears lastnpc so reselecting the same NPC adds its hot point again, and detaches the update
    /// and hot-key listeners.
    /// </summary>
    public override void OnHide()
    {
        lastnpc = null;
        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.HotKey,      OnHotKey);
    }

    private static Comparison<Thing> atq;
    /// <summary>
    /// Per-frame refresh while visible: a group of more than one uses the group path, otherwise the
    /// single thing or area is redrawn and the production list advances by dt.
    /// </summary>
    public override void OnUpdate(float dt)
    {
        if (!Panel.visible)
        {
            return;
        }

        if (things!=null&& things.Count>1)
        {
            UpdateThings();
        }
        else
        {
            UpdateThing(thing, area);
            ProduceList.OnUpdate(dt);
        }
    }

    /// <summary>
    /// Button description holding a label, an action run with the thing and area, an optional
    /// condition and an optional tooltip; the condition and tooltip default to null.
    /// </summary>
    public class BntData
    {
        public string name;
        public Action<Thing, AreaBase> act;
        public Func<Thing, AreaBase, bool> con;
        public string tip;

        public BntData(string n, Action<Thing, AreaBase> a, Func<Thing, AreaBase, bool> c= null, string t=null)
        {
            name = n;
            act = a;
            con = c;
            tip = t;
        }
    }

    List<BntData> BntList = new List<BntData>();
    Dictionary<g_emSelectThingSort, List<BntData>> m_lisThingPBntTemplate = new Dictionary<g_emSelectThingSort, List<BntData>>();
}
