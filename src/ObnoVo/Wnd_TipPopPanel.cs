/*
 * Shows a hover tooltip for a game object: a spirit bar, name, element, description and a
 * rich-text block whose content depends on the object's ThingType. OnShowUpdate takes its
 * arguments in the order thing, optional npc, optional stay flag, and OnBindRollOver calls
 * ShowOrUpdate with that same order for components wired by AddBind. OnUpdate drives the timing:
 * it hides when the object is gone, counts down an auto-hide timer, reveals the pane only after
 * 0.3 s of unscaled time unless stay is set, then refreshes every 0.5 s. UpdateData fills the
 * shared fields and hands off to one builder per ThingType. UpdateThingHUD events clear the HUD
 * flag of the old object when it is replaced and when the window hides.
 */
#pragma warning disable 1591, 0109, 0169, 1587, 1570, 0103, 114, 1801, 414, 219, 472, 1996, 252, 168, 659, 108, 67, 660, 109, 162, 628, 649, 1574, 1573, 1572, 1584, 693, CA1416
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo {
public class Wnd_TipPopPanel : FairyGUI.Window
{
    /// <summary>
    /// Generated component that OnInit creates and sets as the content pane. Every Update* method
    /// writes into its children, so none of them may run before OnInit.
    /// </summary>
    UI_Tip_PopPanel UIInfo;
    public static Wnd_TipPopPanel Instance => UILogicMgr.GetWindow<Wnd_TipPopPanel>();
    /// <summary>
    /// Unscaled seconds counted since the last hide. The pane is revealed once this reaches 0.3,
    /// and OnHide sets it back to zero so each new show waits again.
    /// </summary>
    float waitshow;
    /// <summary>
    /// Auto-hide countdown. Each OnShowUpdate sets it to 0.1, so a caller without stay must show
    /// again every frame or two to keep the window alive. The starting 2 only applies before the
    /// first show.
    /// </summary>
    float keep = 2f;
    /// <summary>
    /// The object being described. It is replaced on every show, and OnUpdate hides the window once
    /// it is null or no longer IsValid.
    /// </summary>
    Thing thing;
    /// <summary>
    /// When true, the keep countdown is skipped and the pane is revealed on the next update without
    /// the 0.3 s delay. OnShowUpdate and OnHide both clear it.
    /// </summary>
    bool stay = false;
    /// <summary>
    /// Optional viewer, read only by the esoterica section of UpdateItem to compare realm levels.
    /// </summary>
    Npc npc;
    /// <summary>
    /// Seconds left until the next periodic refresh while the pane is visible. It is reset to 0.5
    /// after each refresh but is not reset on hide.
    /// </summary>
    float updatawait = 0.5f;

    /// <summary>
    /// The pane starts hidden and is revealed by OnUpdate after the delay. Turning off opaque and
    /// touchable stops the tooltip from catching the pointer, so it does not interfere with hover
    /// on the component beneath it.
    /// </summary>
    protected override void OnInit()
    {
        UIInfo = UI_Tip_PopPanel.CreateInstance();
        this.contentPane = UIInfo;
        contentPane.visible = false;
        UIInfo.opaque = false;
        UIInfo.touchable = false;
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        // The position is recomputed on every call, not only on the first show.
        xy = GRoot.inst.GetPoupPosition(contentPane);
        // The countdown is restarted on each call. Without stay, about 0.1 s without another call
        // hides the window, which also resets waitshow.
        keep = 0.1f;
        // Clears the HUD flag of the previously shown object before it is replaced, so the old
        // object is not left marked.
        if (thing != null)
        {
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateThingHUD, thing, false);
        }
        thing = objs[0] as Thing;
        // A shelf that holds items is described through its first stored item instead of the shelf
        // itself.
        if (thing != null &&thing.TagData.CheckTag("ItemShelf")>0&&thing.Bag.m_lisItems.Count>0)
        {
            thing = thing.Bag.m_lisItems[0];
        }
        // Both values are reset so that a call with fewer arguments does not inherit the npc or
        // stay flag of an earlier show.
        npc = null;
        stay = false;
        if (objs.Length > 1)
        {
            npc = (Npc)objs[1];
        }
        if (objs.Length > 2)
        {
            stay = (bool)objs[2];
        }
        // If the pane is already open, the new object is flagged and redrawn at once. Otherwise
        // the first draw waits for OnUpdate's reveal, and no true HUD event is sent from here.
        if (contentPane.visible)
        {
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateThingHUD, thing, true);
            UpdateData();
        }
    }
    /// <summary>
    /// Fills the fields shared by all types, then dispatches on ThingType. Types not in the switch
    /// leave the previous info text in place.
    /// </summary>
    private void UpdateData()
    {
        // A MaxLing at or above this threshold is treated as unbounded: the bar is full and only
        // the current amount is shown. Otherwise the bar shows a percentage, for example LingV 50
        // and MaxLing 200 give 25 and "50/200".
        if (thing.MaxLing >= 9999999f)
        {
            UIInfo.m_Ling.value = 100;
            UIInfo.m_lingtxt.text = string.Format("{0:F0}", thing.LingV);
        }
        else
        {
            UIInfo.m_Ling.value = (thing.LingV / thing.MaxLing) * 100;
            UIInfo.m_lingtxt.text = string.Format("{0:F0}/{1:F0}", thing.LingV, thing.MaxLing);
        }
        // Resets the layout controller and hides the feng shui widget. Only UpdateBuilding may
        // switch them back on during this refresh.
        UIInfo.m_Type.selectedIndex = 0;
        UIInfo.m_fengshui.visible = false;
        switch (thing.ThingType)
        {
            case g_emThingType.Item:
                UpdateItem();
                break;
            case g_emThingType.Plant:
                UpdatePlant();
                break;
            case g_emThingType.Building:
                UpdateBuilding();
                break;
            case g_emThingType.Npc:
                UpdateNpc();
                break;
        }
    }
    private void UpdateNpc()
    {
        // This local shadows the npc field. It is the object being described, not the viewer.
        Npc npc = thing as Npc;
        UIInfo.m_n3.text = GameDefine.BindUBBColor(GameDefine.GetRateColor(npc.Rate), npc.GetName());
        // The element enum value is used directly as the controller page index.
        UIInfo.m_n8.m_Fouls.selectedIndex = (int)npc.ElementKind;
        UIInfo.m_Type.selectedIndex = 0;
        UIInfo.m_fengshui.visible = false;
        UIInfo.m_Desc.text = GameDefine.GetFixedStory(null, npc.GetDesc());
        UIInfo.m_n11.visible = false;
        UIInfo.m_n10.text = "傀儡";
        string str = string.Empty;
        if (npc.StuffDef != null)
        {
            str+=string.Format("<font color=#D06508>[原材料]</font>\n{0}\n",npc.StuffDef.ThingName);
        }
        str += "<font color=#D06508>[傀 儡]</font>\n";
        str+=string.Format("主人：{0}\n",npc.Author);
        str+=string.Format("耐久：{0:F0}/{1:F0}\n",npc.Hp,npc.MaxHp);
        str+=string.Format("移动速度：{0:F1}米/秒\n",npc.PropertyMgr.GetProperty("MoveSpeed",true));
        // The object block shared by all four builders. Its placeholders are out of order: {1}
        // spirit, {4} spirit gathering, {0} beauty, {3} rate, {2} quality.
        str+=string.Format("<font color=#D06508>[物体]</font>\n灵气：{1:N0}\n聚灵：{4}\n美观：{0}\n品阶：{3}\n品质：{2}",GetBeautyDesc(npc.Beauty),npc.LingV,GetQualityDesc(npc.GetQuality()),GetRateDesc(npc.Rate),GetLingPower(npc.def));
        UIInfo.m_ThingInfoTxt.text = str;
    }

    private void UpdateBuilding()
    {
        BuildingThing build = thing as BuildingThing;
        // The feng shui rank is shown only when the world has feng shui enabled and the building
        // has a rank. Controller page 1 selects the layout that has room for it.
        if (World.Instance.Fengshui && build.FengShui != g_emFengshuiRank.None)
        {
            UIInfo.m_Type.selectedIndex = 1;
            UIInfo.m_fengshui.m_Fs.selectedIndex = (int)build.FengShui;
            UIInfo.m_fengshui.visible = true;
        }
        else
        {
            UIInfo.m_Type.selectedIndex = 0;
            UIInfo.m_fengshui.visible = false;
        }
        UIInfo.m_n3.text = GameDefine.BindUBBColor(GameDefine.GetRateColor(build.Rate), build.GetName());
        UIInfo.m_n8.m_Fouls.selectedIndex = (int)build.ElementKind;
        UIInfo.m_Desc.text = GameDefine.GetFixedStory(null, build.GetDesc());
        UIInfo.m_n11.visible = false;
        // This relies on enum declaration order. States before Stoped show construction progress,
        // for example BuildPercentage 0.4 gives 40 and "40%". All later states show the Hp ratio.
        if (build.BuildingState < g_emBuildingState.Stoped)
        {
            UIInfo.m_Hp.value = build.BuildPercentage * 100f;
            UIInfo.m_hptxt.text = string.Format("{0:N0}%", build.BuildPercentage * 100f);
        }
        else
        {
            UIInfo.m_Hp.value = (build.Hp / build.MaxHp) * 100f;
            UIInfo.m_hptxt.text = string.Format("{0:N0}/{1}", thing.Hp, thing.MaxHp);
        }
        // Status suffix added to the category label. States not listed get no suffix.
        string state = string.Empty;
        switch (build.BuildingState)
        {
            case g_emBuildingState.Stoped:
                state = "(停工)";
                break;
            case g_emBuildingState.Building:
                state = "(建造中)";
                break;
            case g_emBuildingState.WaitBuild:
                state = "(等待建造)";
                break;
            case g_emBuildingState.WaitingMats:
                state = "(缺乏材料)";
                break;
            case g_emBuildingState.WaitMats:
                state = "(等待材料)";
                break;
            case g_emBuildingState.WaitMove:
                state = "(等待移动)";
                break;
            case g_emBuildingState.WaitMoveHere:
                state = "(等待安装)";
                break;
            case g_emBuildingState.Working:
                state = "(工作)";
                break;
        }
        UIInfo.m_n10.text = "建筑" + state;
        string str = string.Empty;
        if (build.StuffDef != null)
        {
            str += string.Format("<font color=#D06508>[原材料]</font>\n{0}\n", build.StuffDef.ThingName);
        }
        // ft collects optional building lines behind its header. ft2 records whether any line was
        // added, so the header is printed only when it has content.
        bool ft2 = false;
        string ft = "<font color=#D06508>[建 筑]</font>";
        if(build.def.Building.NoFengshui<=0 && World.Instance.Fengshui)
        {
            ft+=string.Format("[color=#00FF00](风水建筑)[/color]");
            ft2=true;
        }
        if (build.DriveMachine!=null)
        {
            ft+=string.Format("\n燃料剩余:{0:F0}秒",build.DriveMachine.Duration);
            ft2=true;
        }
        if (build.def.Name=="WaterTank")
        {
            ft2=true;
            ft+=string.Format("\n水量:{0}",build.Bag.GetItemCount("Item_Water"));
        }
        // Owner names are joined with a comma after each name, including the last one.
        if (build.Owners!=null&&build.Owners.Count>0)
        {
            string ids = string.Empty;
            for (int i = 0; i < build.Owners.Count; i++)
            {
                ids+=build.Owners[i].Name+",";
            }
            ft2=true;
            ft+=string.Format("\n拥有者:{0}",ids);
        }
        if (build.def.Building.ProduceKind!=g_emProduceKind.None)
        {
            ft2=true;
            ft+=string.Format("\n所属工作:{0}",GameDefine.GetWorkName(GameDefine.ProdeceLinkWork[build.def.Building.ProduceKind]));
        }
        if (ft2)
        {
            str+=ft+"\n";
        }
        str += string.Format("<font color=#D06508>[物体]</font>\n灵气：{1:N0}\n聚灵：{4}\n美观：{0}\n品阶：{3}\n品质：{2}", GetBeautyDesc(build.Beauty), build.LingV, GetQualityDesc(build.GetQuality()), GetRateDesc(build.Rate),GetLingPower(build.def));
        // Holding LeftControl, LeftAlt and LeftShift during a refresh adds internal IDs and
        // counters. Because refreshes run every 0.5 s, the extra lines appear at the next refresh
        // while the keys are held.
        if(Input.GetKey(KeyCode.LeftControl)&&Input.GetKey(KeyCode.LeftAlt)&& Input.GetKey(KeyCode.LeftShift))
        {
            str+="\nDEBUG:\n";
            str+=string.Format("ID:{2}\nWorkSpace:{0}\nLock:{1}\nWorkCount:{3}\nBurningPoint:{4}\n",build.CheckWorkSpace(true),build.Lock.LockCount,build.ID,build.WorkerCount,build.BurningPoint);
        }
        UIInfo.m_ThingInfoTxt.text = str;
    }

    private void UpdatePlant()
    {
        PlantThing plant = thing as PlantThing;
        UIInfo.m_n3.text = GameDefine.BindUBBColor(GameDefine.GetRateColor(plant.Rate), plant.GetName());
        UIInfo.m_n8.m_Fouls.selectedIndex = (int)plant.ElementKind;
        UIInfo.m_Hp.value = (plant.Hp / plant.MaxHp) * 100f;
        UIInfo.m_Desc.text = GameDefine.GetFixedStory(null, plant.GetDesc());
        UIInfo.m_n11.visible = false;
        UIInfo.m_hptxt.text = string.Format("{0:N0}/{1}", thing.Hp, thing.MaxHp);
        // Line saying whether the object can be selected, based on def.SelectAble.
        string str = thing.def.SelectAble > 0 ? "<font color=#00FF00>可选中</font>\n" : "<font color=#FF0000>不可选中</font>\n";
        string state = string.Empty;
        // The growth section applies only to high and low plants that are not tagged _LittleRock.
        // GrowDisable hides the status suffix but still shows the growth lines.
        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant || plant.def.Plant.Kind == g_emPlantKind.LowPlant)
        {
            if (plant.TagData.CheckTag("_LittleRock")<=0)
            {
                if (!plant.GrowDisable)
                {
                    switch (plant.PlantState)
                    {
                        case g_emPlantState.Growing:
                            state = "(成长中)";
                            break;
                        case g_emPlantState.HarvestedDie:
                            state = "(被收获)";
                            break;
                        case g_emPlantState.Riped:
                            state = "(已成熟)";
                            break;
                        case g_emPlantState.Riping:
                            state = "(成熟中)";
                            break;
                        case g_emPlantState.Wither:
                            state = "(凋谢中)";
                            break;
                        case g_emPlantState.FireDie:
                            state = "(被烧毁)";
                            break;
                    }
                    // Later checks override the state chosen above. Zero efficiency replaces it
                    // with the stopped label, and IsRest clears it completely, so IsRest wins.
                    if (plant.GrowEfficiency == 0)
                    {
                        state = "(生长停止)";
                    }
                    if (plant.IsRest)
                    {
                        state = string.Empty;
                    }
                }
                // GrowEfficiency is a fraction and is multiplied by 100. GrowProgress and
                // HarvestProgress are printed as they are.
                str += string.Format("<font color=#D06508>[植 物]</font>\n生长效率:{0:N1}%", plant.GrowEfficiency * 100);
                if (plant.WitherReason != g_emPlantWitherReason.None)
                {
                    str += string.Format("[color=#FF0000]{0}[/color]", GameDefine.GetWitherReason(plant.WitherReason));
                }
                str += string.Format("\n生长百分比:{0:N1}%", plant.GrowProgress);
                str += string.Format("\n成熟百分比:{0:N1}%", plant.HarvestProgress);
            }
        }
        // Category label: a mine kind or a _LittleRock tag counts as ore, the Object kind as an
        // object, and everything else as a plant.
        if(plant.def.Plant.Kind == g_emPlantKind.Mine || plant.TagData.CheckTag("_LittleRock")>0)
        {
            UIInfo.m_n10.text = "矿石";
        }
        else if (plant.def.Plant.Kind == g_emPlantKind.Object)
        {
            UIInfo.m_n10.text = "物体";
        }
        else
        {
            UIInfo.m_n10.text = "植物";
        }
        UIInfo.m_n10.text += state;
        // Starts with a newline because the growth lines above do not end with one.
        str +=string.Format("\n<font color=#D06508>[物体]</font>\n灵气：{1:N0}\n聚灵：{4}\n美观：{0}\n品阶：{3}\n品质：{2}", GetBeautyDesc(plant.Beauty), plant.LingV, GetQualityDesc(plant.GetQuality()), GetRateDesc(plant.Rate),GetLingPower(plant.def));
        if(Input.GetKey(KeyCode.LeftControl)&&Input.GetKey(KeyCode.LeftAlt)&& Input.GetKey(KeyCode.LeftShift))
        {
            str+="\nDEBUG:\n";
            str+=string.Format("ID:{1}\nLock:{0}\nBurningPoint:{2}\n",plant.Lock.LockCount,plant.ID,plant.BurningPoint);
            if (plant.SpaceThing!=null)
            {
                str+=string.Format("SpaceFree:{0}/{1} SpaceLock:{2}",plant.SpaceThing.Lock.FreeCount,plant.SpaceThing.Lock.ToltalCount,plant.SpaceThing.Lock.LockCount);
            }
        }
        UIInfo.m_ThingInfoTxt.text = str;
    }

    /// <summary>
    /// Shows AddionLing divided by 10 with two decimals, so 25 becomes "2.50". A missing Ling block
    /// or a zero value gives the "none" text.
    /// </summary>
    string GetLingPower(ThingDef def)
    {
        if(def.Ling==null||def.Ling.AddionLing==0)
        {
            return "无";
        }
        return string.Format("{0:F2}",def.Ling.AddionLing/10f);
    }

    /// <summary>
    /// A non-negative quality gets a rounded percentage suffix, for example 0.75 gives "(75)".
    /// Negative values show only the mapped text and color.
    /// </summary>
    private string GetQualityDesc(float p)
    {
        string color = string.Empty;
        if(p>=0)
        {
            color=string.Format("({0:N0})",p*100);
        }
        color = string.Format("[color={1}]{0}[/color]{2}", GameDefine.GetValueByMap(GameDefine.Quality2Txt, p),GameDefine.GetValueByMap(GameDefine.Quality2Color, p),color);
        return color;
    }
    private string GetRateDesc(int p)
    {

        // The rate color is converted to a hex string, and the # is added here. The raw rate
        // follows in parentheses.
        string color = string.Format("[color=#{1}]{0}[/color]({2})", GameDefine.GetValueByMap(GameDefine.Rate2Txt, p),GameUlt.Color2HtmlString(GameDefine.GetRateColor(p)),p);
        return color;
    }
    private string GetBeautyDesc(float p)
    {
        // Unlike GetRateDesc, the color from the beauty map is inserted exactly as stored. The raw
        // beauty value is appended.
        string color = string.Format("[color={1}]{0}[/color]({2})", GameDefine.GetValueByMap(GameDefine.Beauty2Txt,p),GameDefine.GetValueByMap(GameDefine.Beauty2Color, p),p);
        return color;
    }

    /// <summary>
    /// Compares a magic-tool stat with its base value and returns one to three red minus signs or
    /// green plus signs. With fan, the ratio is mirrored around 1 for stats where lower is better.
    /// </summary>
    string GetFabaoValueDesc(float v,float bv,bool fan=false)
    {
        // Examples: 70 over 100 gives 0.7 and "--", and 130 over 100 gives 1.3 and "++". With fan,
        // 0.7 becomes 1.3 and also "++". A base of 0 with a positive value gives Infinity and
        // "+++".
        float rate = v / bv;
        if (fan)
        {
            rate = 2 - rate; 
        }
        if (rate<1)
        {
            if (rate <= 0.6f)
            {
                return "[color=#FF0000]---[/color]";
            }
            else if (rate <= 0.8f)
            {
                return "[color=#FF0000]--[/color]";
            }
            else if (rate < 1)
            {
                return "[color=#FF0000]-[/color]";
            }
        }
        else
        {
            if (rate >= 1.4f)
            {
                return "[color=#00FF00]+++[/color]";
            }
            else if (rate >= 1.2f)
            {
                return "[color=#00FF00]++[/color]";
            }
            else if(rate>=1)
            {
                return "[color=#00FF00]+[/color]";
            }
        }
        // Reached only when rate is NaN, such as 0 over 0, because every comparison fails.
        // string.Format prints the null as empty.
        return null;
    }
    /// <summary>
    /// Builds the item text from optional blocks. Equipment, food, drug and esoterica each collect
    /// into decstr and are appended only if showDec was set. Elixir and magic-tool lines go
    /// straight into str.
    /// </summary>
    private void UpdateItem()
    {
        ItemThing item = thing as ItemThing;
        // A stack count above 1 is placed before the name, so 5 items show as "(5)" followed by
        // the name.
        UIInfo.m_n3.text = GameDefine.BindUBBColor(GameDefine.GetRateColor(item.Rate), string.Format("{0}{1}", item.Count > 1 ? string.Format("({0})", item.Count) : string.Empty, item.GetName()));
        UIInfo.m_n8.m_Fouls.selectedIndex = (int)item.ElementKind;
        UIInfo.m_n10.text = GameDefine.GetItemLalbeName(item.def.Item.Lable);
        UIInfo.m_Hp.value = (item.Hp / item.MaxHp) * 100;
        UIInfo.m_Desc.text = GameDefine.GetFixedStory(null, item.GetDesc());
        UIInfo.m_hptxt.text = string.Format("{0:N0}/{1}", thing.Hp, thing.MaxHp);
        // An item that is rotting shows the time left as Hp divided by RotSpeed. Failing that, a
        // definition with a rot delay shows the time until rotting starts. Otherwise the rot label
        // is hidden.
        if (item.RotSpeed > 0)
        {
            UIInfo.m_n11.text = string.Format("腐朽中({0})", GameDefine.Time2String(item.Hp / item.RotSpeed));
            UIInfo.m_n11.visible = true;
        }
        else if (item.def.Item.Rot!=null&&item.def.Item.Rot.DaysToRotStart>0)
        {
            UIInfo.m_n11.text = string.Format("{0}后开始腐朽", GameDefine.Time2String(item.RotStartDay));
            UIInfo.m_n11.visible = true;
        }
        else
        {
            UIInfo.m_n11.visible = false;
        }
        string str = thing.def.SelectAble > 0 ? "<font color=#00FF00>可选中</font>" : "<font color=#FF0000>不可选中</font>";
        if(item.Bind2Npc>0)
        {
            // The bound owner is looked up by ID. This branch ends with an extra blank line, while
            // the unbound branch ends with a single newline.
            str+=string.Format("  <font color=#00FF00>[绑定：{0}]</font>\n\n",ThingMgr.Instance.FindThingByID(item.Bind2Npc).GetName());
        }
        else
        {
            str+="\n";
        }
        if (item.YouPower > 0)
        {
            str += string.Format("幽淬次数：{0}次\n", item.YouPower);
        }
        if (item.LingPower > 0)
        {
            str += string.Format("灵粹次数：{0}次\n", item.LingPower);
        }
        if(item.IsFaBao)
        {
            str+=string.Format("<font color=#D06508>[原材料]</font>\n{0}\n",item.Fabao.OName);
        }
        else if (item.StuffDef!=null)
        {
            str+=string.Format("<font color=#D06508>[原材料]</font>\n{0}\n",item.StuffDef.ThingName);
        }
        bool showDec = false;
        string decstr = string.Empty;
        // Quality multiplier applied to the damage, property, shield and temperature values below.
        float baseChang = item.GetQualityEquipValue();
        if (item.def.Item.Equip != null || item.EquptData!=null)
        {
            decstr += "<font color=#D06508>[装 备]</font>\n";
            if (item.def.Item.Equip != null && item.def.Item.Equip.Damage > 0&&!item.IsFaBao)
            {
                showDec = true;
                // For example, Damage 10, Rate 3 and baseChang 1 give 10 × 1.3 = 13.0.
                var dmg = item.def.Item.Equip.Damage * (1 + item.Rate * 0.1f * baseChang);
                decstr += string.Format("伤害强度：{0:N1}\n", dmg);
            }
            if (item.EquptData!=null)
            {
                showDec = true;
                // Instance properties are listed first, then properties from the definition, so
                // both sources appear. A zero addp means a flat addv. Otherwise it is a
                // percentage, for example addp 0.05 with baseChang 1.2 gives "6.00%".
                foreach (var dp in item.EquptData)
                {
                    PropertyDef def = PropertyMgr.Instance.GetDef(dp.name);
                    decstr+=string.Format("{0}: {1:F2}{2}\n",def.DisplayName,dp.addp==0?(dp.addv*baseChang):(dp.addp*baseChang*100),dp.addp==0?string.Empty:"%");
                }
            }
            if (item.def.Item.Equip != null && item.def.Item.Equip.EquptData != null)
            {
                showDec = true;
                foreach (var dp in item.def.Item.Equip.EquptData)
                {
                    PropertyDef def = PropertyMgr.Instance.GetDef(dp.name);
                    decstr+=string.Format("{0}: {1:F2}{2}\n",def.DisplayName,dp.addp==0?(dp.addv*baseChang):(dp.addp*baseChang*100),dp.addp==0?string.Empty:"%");
                }
            }
        }
        // These lines join the same equipment block. They also set showDec, which causes that
        // block to be printed.
        if (item.AttackSpeed > 0)
        {
            showDec = true;
            decstr += string.Format("攻击速度：{0:N2}次/秒\n", item.AttackSpeed);
            decstr += string.Format("攻击距离：{0:N2}米\n", item.def.Item.Equip.AttackRange);
        }
        if (item.LingShield > 0)
        {
            showDec = true;
            decstr += string.Format("护盾转化加成：{0:N3}/点\n", item.LingShield*baseChang);
        }
        if(item.TempMaxAdd!=0)
        {
            showDec = true;
            // Only positive values get an explicit "+". Negative values already carry their own
            // minus sign.
            decstr += string.Format("最适温度上限：{1}{0:N2}度\n", item.TempMaxAdd * baseChang,item.TempMaxAdd*baseChang>0?"+":string.Empty);
        }
        if(item.TempMinAdd!=0)
        {
            showDec = true;
            decstr += string.Format("最适温度下限：{1}{0:N2}度\n", item.TempMinAdd * baseChang,item.TempMinAdd*baseChang>0?"+":string.Empty);
        }

        if (showDec)
        {
            str += decstr;
        }
        

        // The flag and buffer are reset so that each section decides for itself whether it is
        // shown.
        showDec = false;
        decstr = string.Empty;
        if (item.def.Item.Food!=null)
        {
            var food = item.def.Item.Food;
            decstr += "<font color=#D06508>[食 用]</font>\n";
            // Marks food that cannot be eaten directly. The food block is printed only if at least
            // one of the four values is positive.
            if(food.EatDirectable<=0)
            {
                decstr += "<font color=#FF0000>(生食)</font>\n";
            }
            if(food.PracticeNutrition>0)
            {
                decstr+=string.Format("精元：{0}\n",food.PracticeNutrition);
                showDec = true;
            }
            if(food.Nutrition>0)
            {
                decstr+=string.Format("食物：{0}\n",food.Nutrition);
                showDec = true;
            }
            if(food.Water>0)
            {
                decstr+=string.Format("水份：{0}\n",food.Water);
                showDec = true;
            }
            if(food.FunAddion>0)
            {
                decstr+=string.Format("娱乐：{0}\n",food.FunAddion);
                showDec = true;
            }
        }
        if (showDec)
        {
            str += decstr;
        }
        showDec = false;
        decstr = string.Empty;
        if (item.def.Item.Drug != null)
        {
            DrugData ds = item.def.Item.Drug;
            decstr += "<font color=#D06508>[药物]</font>\n";
            if(ds.Value>0)
            {
                decstr += string.Format("治疗效率：{0:N2}\n",ds.Value);
                showDec = true;
            }
            if(ds.Duration>0)
            {
                decstr += string.Format("持续时间：{0:N2}天\n",ds.Duration);
                showDec = true;
            }
            // The body-part line does not set showDec, so the drug block appears only if Value or
            // Duration is positive. Parts equal to None are skipped.
            if(ds.Parts!=null)
            {
                decstr+=string.Format("作用部位：");
                foreach (var part in ds.Parts)
                {
                    if (part!=g_emBodyPartKind.None)
                    {
                        decstr+=GameDefine.BodyPartTxt[part]+" ";
                    }
                }
                decstr+="\n";
            }
        }
        if (showDec)
        {
            str += decstr;
        }
        showDec = false;
        decstr = string.Empty;
        if (item.IsEsoterica)
        {
            EsotericaData es = EsotericaMgr.Instance.GetEsoterica(item.EsotericaID);
            EsoteriacDef def = EsotericaMgr.Instance.GetEsotericaTemplate(es.TID);
            decstr += "<font color=#D06508>[秘籍]</font>\n";
            decstr+=string.Format("[color=#00FF00][装备后可参悟][/color]\n");
            decstr+=string.Format("提高道行:{0}\n",es.Difficulty);
            // showDec is set only here, so the whole esoterica block, including its contents, is
            // shown only when a realm level is required.
            if(es.GLevel>0)
            {
                showDec = true;
                // When a viewer npc was passed, its own realm is shown next to the required one,
                // and a warning is added if it falls short.
                if(npc!=null)
                {
                    decstr+=string.Format("需求境界：{0}({1})\n",GameDefine.GongStageLevelTxt[es.GLevel],GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel]);
                    if(npc.PropertyMgr.Practice.GongStateLevel<es.GLevel)
                    {
                        decstr+=string.Format("<font color=#FF0000>(境界不够，无法修炼)</font>\n");
                    }
                }
                else
                {
                    decstr+=string.Format("需求境界：{0}\n",GameDefine.GongStageLevelTxt[es.GLevel]);
                }
            }
            decstr+="秘籍内容:\n";
            decstr+=string.Format("<font color=#9e6404>{0}</font>\n",GameDefine.GetFixedStory(null,def.GetEffectDesc(es)));
        }
        if (showDec)
        {
            str += decstr;
        }
        showDec = false;
        decstr = string.Empty;
        if (item.def.Item.Elixir != null)
        {
            ElixirData ds = item.def.Item.Elixir;
            str += "<font color=#D06508>[丹药]</font>\n";
            if (ds.RecoveryValue > 0)
            {
                str += string.Format("治疗效率：{0:N2}\n", ds.RecoveryValue);
            }
            if (ds.RecoveryDuration > 0)
            {
                str += string.Format("持续时间：{0:N2}天\n", ds.RecoveryDuration);
            }
            if (ds.Ling>0)
            {
                str+=string.Format("灵气：{0}\n",ds.Ling);
            }
            if (ds.ZhuJi>0)
            {
                str+=string.Format("筑基值：{0}\n",ds.ZhuJi);
            }
            if(ds.TreeExp>0)
            {
                str+=string.Format("参悟经验：{0}\n",ds.TreeExp);
            }
            // Any value other than 1 is shown as its shortfall from 1, so 0.8 appears as "20.00%".
            if (ds.Fesistance != 1)
            {
                str += string.Format("耐药性：{0:P2}\n", 1 - ds.Fesistance);
            }
        }
        if(item.IsFaBao)
        {
            FabaoData fd = item.Fabao;
            str+="<font color=#D06508>[法宝]</font>\n";
            if(item.Fabao.Kind==g_emItemLable.FightFabao)
            {
                str+=string.Format("天劫洗练：{0}次\n",fd.GodCount);
            }
            // Each TxtFabaoP entry is used as the format string and receives the value as argument
            // 0. Combat tools also get a " ({1})" marker comparing the value with its base. The
            // Suffer stat is compared in reverse.
            foreach (var item2 in fd.PS)
            {
                float value = fd.GetProperty((Fight.g_emFaBaoP)item2.Key);
                if (item.Fabao.Kind == g_emItemLable.FightFabao)
                {
                    float bv = fd.GetBaseValue((Fight.g_emFaBaoP)item2.Key);
                    str += string.Format(Fight.FightDefine.TxtFabaoP[(Fight.g_emFaBaoP)item2.Key] + " ({1})\n", value, GetFabaoValueDesc(value, bv, item2.Key == (int)Fight.g_emFaBaoP.Suffer));
                }
                else
                {
                    str+=string.Format(Fight.FightDefine.TxtFabaoP[(Fight.g_emFaBaoP)item2.Key]+"\n",value);
                }
            }
        }
        string author = string.Empty;
        if (item.IsArt)
        {
            showDec = true;
            author = "<font color=#80D5FF>[精品]</font>";
        }
        // Unlike the other builders, this object block ends with a newline, so the maker line
        // starts on its own line.
        str += string.Format("<font color=#D06508>[物体]</font>\n灵气：{1:N0}\n聚灵：{4}\n美观：{0}\n品阶：{3}\n品质：{2}\n", GetBeautyDesc(item.Beauty), item.LingV, GetQualityDesc(item.GetQuality()), GetRateDesc(item.Rate), GetLingPower(item.def));
        if (!string.IsNullOrEmpty(item.Author))
        {
            str+="制作者："+item.Author;
        }
        if(Input.GetKey(KeyCode.LeftControl)&&Input.GetKey(KeyCode.LeftAlt)&& Input.GetKey(KeyCode.LeftShift))
        {
            str+="\nDEBUG:\n";
            str+=string.Format("ID:{2}\nFree:{0}\nLock:{1}\nStuff:{3}\nBurningPoint:{4}\n",item.FreeCount,item.Lock.LockCount,item.ID,item.StuffDef!=null?item.StuffDef.Name:string.Empty,item.BurningPoint);
            if (item.SpaceThing!=null)
            {
                str+=string.Format("SpaceFree:{0}/{1} SpaceLock:{2}\n",item.SpaceThing.Lock.FreeCount,item.SpaceThing.Lock.ToltalCount,item.SpaceThing.Lock.LockCount);
            }
        }
        UIInfo.m_ThingInfoTxt.text = str;
    }

    /// <summary>
    /// Hooks hover on a UI component to this popup. Only IDs are stored in data2 and data3, so the
    /// object and owner are looked up again on every rollover.
    /// </summary>
    public void AddBind(GComponent ct, Thing t, Npc owner = null)
    {
        ct.onRollOver.Add(OnBindRollOver);
        ct.onRollOut.Add(OnBindRollOut);
        ct.data2 = t.ID;
        if (owner!=null)
        {
            ct.data3 = owner.ID;
        }
    }

    /// <summary>
    /// Detaches the same handlers that AddBind added and clears the stored IDs, so a reused
    /// component does not show a stale object.
    /// </summary>
    public void RemoveBind(GComponent ct)
    {
        ct.onRollOver.Remove(OnBindRollOver);
        ct.onRollOut.Remove(OnBindRollOut);
        ct.data2 = null;
        ct.data3 = null;
    }

    private void OnBindRollOver(EventContext context)
    {
        int id = (int)((context.sender as GComponent).data2);
        object ownerData = (context.sender as GComponent).data3;
        Thing owner = ownerData != null ? ThingMgr.Instance.FindThingByID((int)ownerData) : null;
        // Always passes stay as true, so a bound hover is shown without the 0.3 s delay and stays
        // until the rollout hides it.
        ShowOrUpdate(ThingMgr.Instance.FindThingByID(id), owner,true);
    }

    private void OnBindRollOut(EventContext context)
    {
        Hide();
    }

    /// <summary>
    /// Runs once per frame in this order: validity check, auto-hide countdown, delayed reveal, then
    /// periodic refresh. The early return stops the later steps from touching an invalid object.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if(thing==null||!thing.IsValid)
        {
            Hide();
            return;
        }

        // Unscaled time is used so the countdowns keep running while game time is paused or
        // scaled.
        if (!stay && keep > 0)
        {
            keep -= Time.unscaledDeltaTime;
            if (keep <= 0)
            {
                Hide();
            }
        }

        if (waitshow < 0.3f)
        {
            waitshow += Time.unscaledDeltaTime;
            // With stay, the pane is revealed on the first frame. Otherwise it waits for waitshow
            // to reach 0.3.
            if (waitshow >= 0.3f|| stay)
            {
                UpdateData();
                contentPane.visible = true;
            }
        }

        // While visible, the pane is redrawn every 0.5 s so changing values stay current. Because
        // updatawait is not reset on hide, the first refresh after a new reveal can come sooner.
        if (contentPane.visible)
        {
            if (updatawait > 0)
            {
                updatawait -= Time.unscaledDeltaTime;
            }
            if (updatawait <= 0)
            {
                UpdateData();
                updatawait = 0.5f;
            }
        }
    }
    /// <summary>
    /// Clears the HUD flag, the stay flag and the reveal delay, so the next show starts fresh. The
    /// thing field is kept until the next OnShowUpdate.
    /// </summary>
    protected override void OnHide()
    {
        EventMgr.Instance.EventTrigger(g_emEvent.UpdateThingHUD, thing, false);
        stay = false;
        waitshow = 0f;
        contentPane.visible = false;
    }
}
}
