/*
 * Fills the health panel for one NPC with a row of body-function bars refreshed every frame, an
 * overall health bar, and a list of damaged and lost body parts with one entry per injury and
 * detailed tooltips. UpdateData selects the NPC and rebuilds the part list. OnShow subscribes to
 * health-change events, so the list is rebuilt whenever the shown NPC's health changes, and OnHide
 * unsubscribes. GetTip turns a set of injuries into tooltip text with severity, pain and healing
 * trend.
 */
using System;
using System.Collections.Generic;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Panel_NpcHealth : Panel_Base
    {
        UI.InGame.UI_NpcHealthPanel Panel;
        Npc npc;
        
        /// <summary>
        /// Tooltip templates for each body function, where {0:P0} renders a fraction as a whole
        /// percent (0.85 as 85%). UpdateFunctions looks up every key from Pain up to Sense_Normal,
        /// so each of them needs an entry here.
        /// </summary>
        Dictionary<g_emNpcBasePropertyType, string> FunctionDesc =
            new Dictionary<g_emNpcBasePropertyType, string>()
            {
                {g_emNpcBasePropertyType.Pain , "痛感({0:P0})\n受伤会导致疼痛，当疼痛超过一定值会影响意识。"},
                {g_emNpcBasePropertyType.Consciousness , "意识({0:P0})\n大脑受伤会影响该值，意识影响工作效率，当意识过低会导致昏迷。"},
                {g_emNpcBasePropertyType.Meridian , "经脉({0:P0})\n经脉受伤会影响该值，经脉影灵气最大值及修炼效率，经脉过低会导致无法修炼。"},
                {g_emNpcBasePropertyType.Movement , "移动({0:P0})\n下肢受伤会影响该值，移动影响走路速度和一些体力工作的效率。"},
                {g_emNpcBasePropertyType.Operation , "身手({0:P0})\n上肢受伤会影响该值，身手影响大部分工作的效率。"},
                {g_emNpcBasePropertyType.Feeling , "感知({0:P0})\n眼睛与耳朵受伤会影响该值，感知影响视野范围和精细工作的效率。"},
            };

        public Panel_NpcHealth(UI.InGame.UI_NpcHealthPanel p)
        {
            Panel = p;
        }

        public override void OnShow(object[] objs = null)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
        }
        void OnNpcHealthChanged(Thing t, params object[] objs)
        {
            if (t != npc) return;
            UpdateData(npc);
        }

        public override void OnHide()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcHealthChanged,OnNpcHealthChanged);
        }
        public override void OnUpdate(float dt)
        {
            // npc must already be set by UpdateData, because both the function bars and the health
            // bar read it every frame.
            base.OnUpdate(dt);
            UpdateFunctions();
            Panel.m_n122.value = npc.HealthValue * 100;
        }
        void UpdateFunctions()
        {
            int index = 0;
            // Bars are matched to m_n120's children by position, one per function from Pain up to
            // but not including Sense_Normal, so the list must hold at least that many children in
            // enum order.
            for (g_emNpcBasePropertyType key = g_emNpcBasePropertyType.Pain; key < g_emNpcBasePropertyType.Sense_Normal; key++)
            {
                UI_JinengProgressBar gobj = Panel.m_n120.GetChildAt(index++) as UI_JinengProgressBar;
                
                gobj.m_text.text = GameDefine.GetBasePropertyName(key);
                // A dead NPC shows every function at 0.
                if (npc.IsDeath)
                {
                    gobj.value = 0;
                    gobj.m_level.text = $"{0:N0}%";
                    gobj.tooltips = String.Format(FunctionDesc[key], 0);
                    continue;
                }

                var value = npc.PropertyMgr.GetBodyFunction(key);
                if(key==g_emNpcBasePropertyType.Pain)
                {
                    // Pain is shown relative to the PainTolerance property: pain 30 with tolerance
                    // 60 puts the bar at 50 with the text 50.00%, while the tooltip formats pain
                    // divided by 100, so 30 shows as 30%.
                    var pvalue = value / npc.GetProperty("PainTolerance");
                    gobj.value = pvalue * 100;
                    gobj.m_level.text =$"{gobj.value:F2}%";
                    gobj.tooltips = String.Format(FunctionDesc[key], value / 100);
                    continue;
                }

                // Puppets and zombies keep only Movement and Operation; every other function reads
                // 0.
                if (npc.IsPuppet || npc.IsZombie)
                {
                    if (key != g_emNpcBasePropertyType.Movement && key != g_emNpcBasePropertyType.Operation)
                    {
                        value = 0;
                    }
                }
                // Other functions are fractions: 0.85 puts the bar at 85 with the text 85%.
                gobj.tooltips = String.Format(FunctionDesc[key], value);
                gobj.value = value*100;
                gobj.m_level.text = $"{value*100:N0}%";
            }
        }
        
        /// <summary>
        /// 切换到不同人的时候会有刷新
        /// </summary>
        public void UpdateData(Npc me)
        {
            npc = me;
            Panel.m_n121.RemoveChildrenToPool();
            // m_n126 is shown only when the body has no damaged and no removed parts.
            Panel.m_n126.visible = npc.PropertyMgr.BodyData.DamageParts.Count == 0 && npc.PropertyMgr.BodyData.RemovedParts.Count == 0;
            // The death-cause line is cleared unless the NPC is dead and has a non-empty cause.
            if (!npc.IsDeath || string.IsNullOrEmpty(npc.DieCause))
            {
                Panel.m_n127.text = null;
            }
            else
            {
                Panel.m_n127.text = $"死因：{npc.DieCause}";
            }

            for (int i = 0; i < npc.PropertyMgr.BodyData.DamageParts.Count; i++)
            {
                ListFix List = new ListFix(true);
                var p = npc.PropertyMgr.BodyData.DamageParts[i];
                UI_Item_Damages tool = Panel.m_n121.AddItemFromPool() as UI_Item_Damages;
                tool.m_Mode.selectedIndex = 0;
                tool.m_n109.text = p.def.DisplayName;
                tool.m_partP.text = $"{p.Integrity:P1}";
                tool.m_n111.RemoveChildrenToPool();
                // Parts of kind Any get a fixed label; any other kind is looked up in BodyPartTxt,
                // so it needs an entry there.
                string kind = p.def.Kind == g_emBodyPartKind.Any ? "无" : GameDefine.BodyPartTxt[p.def.Kind];
                string cans = string.Empty;
                if (p.def.Function != null)
                {
                    foreach (var hh in p.def.Function)
                    {
                        // A function entry maps to a base property by its offset from Meridian:
                        // Kind 0 gives Meridian, Kind 1 the next enum value, and so on.
                        g_emNpcBasePropertyType gb = (g_emNpcBasePropertyType)((int)g_emNpcBasePropertyType.Meridian + (int)hh.Kind);
                        cans += "\n   " + GameDefine.GetBasePropertyName(gb);
                    }

                }
                tool.tooltips =string.Format("{0}\n类型：{1}\n致命部位：{2}\n\n影响：{3}",
                    p.def.DisplayName,
                    kind,
                    p.def.Deadly > 0 ? "是" : "否",
                    cans);
                // Each injury is added under its display name with the injury object as data.
                // ItemDid then calls back with a name and a data collection, and the callback adds
                // one pooled list entry per call.
                for (int j = 0; j < p.Damages.Count; j++)
                {
                    var d = p.Damages[j];
                    List.AddItem(d.def.DisplayName, 0, null , p.Damages[j]);
                }

                List.ItemDid((name, value, des ,datas) =>
                {
                    var damageitem = tool.m_n111.AddItemFromPool() as UI_DamageInfoListItem;
                    damageitem.title = name;
                    // The whole data collection goes to GetTip, which reads it as a List<object>
                    // of injuries, while only the first injury decides the entry's styling.
                    damageitem.SetTooltip((gobj,obj)=>GetTip(gobj,obj), datas);
                    var d = (datas[0] as NpcBodyData.NpcDamage);
                    // Labels strictly between Fa and InnerFlag_End set m_Five and m_Mode to 1.
                    // Labels below Ling set m_Fouls to the label value minus one, and Ling itself
                    // sets it to 7.
                    if (d.def.Lable>g_emDamageLable.Fa
                        &&d.def.Lable<g_emDamageLable.InnerFlag_End)
                    {
                        damageitem.m_Five.selectedIndex = 1;
                        if(d.def.Lable<g_emDamageLable.Ling)
                            damageitem.m_n19.m_Fouls.selectedIndex=(int)d.def.Lable-1;
                        else if(d.def.Lable==g_emDamageLable.Ling)
                            damageitem.m_n19.m_Fouls.selectedIndex=7;
                        damageitem.m_Mode.selectedIndex =1;
                    }
                    else
                    {
                        damageitem.m_Five.selectedIndex = 0;
                        damageitem.m_Mode.selectedIndex =0;
                    }
                }, null);
            }
            for (int i = 0; i < npc.PropertyMgr.BodyData.RemovedParts.Count; i++)
            {
                var p = npc.PropertyMgr.BodyData.RemovedParts[i];
                // A lost part whose parent is also lost is skipped, so for a lost child under a
                // lost parent only the parent is listed.
                if (p.Parent != null && npc.PropertyMgr.BodyData.RemovedParts.Contains(p.Parent))
                {
                    continue;
                }
                UI_Item_Damages tool = Panel.m_n121.AddItemFromPool() as UI_Item_Damages;
                tool.m_n109.text = p.def.DisplayName;
                tool.m_Mode.selectedIndex = 1;
                tool.m_n111.RemoveChildrenToPool();
                // A lost part shows 0% integrity and a leading "lost" entry without tooltip,
                // followed by its injuries styled the same way as for damaged parts.
                tool.m_partP.text=$"{0:P0}";
                UI_DamageInfoListItem damageitem = tool.m_n111.AddItemFromPool() as UI_DamageInfoListItem;
                damageitem.m_Five.selectedIndex = 0;
                damageitem.text = "已失去";
                damageitem.tooltips = null;
                damageitem.SetTooltip(null,null);
                string kind = p.def.Kind == g_emBodyPartKind.Any ? "无" : GameDefine.BodyPartTxt[p.def.Kind];
                string cans = string.Empty;
                if (p.def.Function != null)
                {
                    foreach (var hh in p.def.Function)
                    {
                        g_emNpcBasePropertyType gb = (g_emNpcBasePropertyType)((int)g_emNpcBasePropertyType.Meridian + (int)hh.Kind);
                        cans += "\n   " + GameDefine.GetBasePropertyName(gb);
                    }
                    
                }
                tool.tooltips = string.Format("{0}\n类型：{1}\n致命部位：{2}\n\n影响：{3}",
                    p.def.DisplayName,
                    kind,
                    p.def.Deadly > 0 ? "是" : "否",
                    cans);
                ListFix List = new ListFix(true);
                for (int j = 0; j < p.Damages.Count; j++)
                {
                    var d = p.Damages[j];
                    List.AddItem(d.def.DisplayName, 0, null ,p.Damages[j] );
                }
                
                List.ItemDid((name, value, des ,datas) =>
                {
                   damageitem =tool.m_n111.AddItemFromPool() as UI_DamageInfoListItem;
                    damageitem.title = name;
                    damageitem.SetTooltip((gobj,obj)=>GetTip(gobj,obj),datas);
                    var d = (datas[0] as NpcBodyData.NpcDamage);
                    if (d.def.Lable>g_emDamageLable.Fa
                        &&d.def.Lable<g_emDamageLable.InnerFlag_End)
                    {
                        damageitem.m_Five.selectedIndex = 1;
                        if(d.def.Lable<g_emDamageLable.Ling)
                            damageitem.m_n19.m_Fouls.selectedIndex=(int)d.def.Lable-1;
                        else if(d.def.Lable==g_emDamageLable.Ling)
                            damageitem.m_n19.m_Fouls.selectedIndex=7;
                        damageitem.m_Mode.selectedIndex = 1;
                    }
                    else
                    {
                        damageitem.m_Five.selectedIndex = 0;
                        damageitem.m_Mode.selectedIndex = 0;

                    }
                }, null);
                // The injury list is resized to fit all its entries, including the lost marker.
                tool.m_n111.ResizeToFit(tool.m_n111.numChildren);
            }
        }

        private string GetTip(FairyGUI.GObject gobj, object obj)
        {
            // obj is the data collection from the list callback. Each element is read as an
            // NpcDamage, and the per-injury texts are joined with a "-" separator line.
            List<object> lists = obj as List<object>;
            string mes = string.Empty;
            foreach(var p in lists)
            {
                NpcBodyData.NpcDamage d= (p as NpcBodyData.NpcDamage);

                string m;
                // Once the part's integrity is zero or below, only the injury's source is shown,
                // if it has one.
                if (d.Part.Integrity <= 0)
                {
                    m = string.Format("{0}", d.From != null ? $"来自:{d.From}" : string.Empty);
                }
                else
                {
                    float tre = d.TreatValue;
                    string trt = "[color=#909090]不变[/color]";
                    // A positive TreatValue means the injury is worsening, and the time left is (1
                    // - Progress) / TreatValue; progress 0.4 at 0.01 gives 60, which is passed to
                    // Time2String.
                    if (tre>0&&d.Progress < 1)
                    {
                        trt = $"[color=#FF0000]{GameDefine.Time2String((1 - d.Progress) / tre)}后完全恶化[/color]";
                    }

                    // A negative TreatValue means healing, and the time left is Progress /
                    // -TreatValue; 0.4 at -0.02 gives 20. A zero value, or progress already at its
                    // bound, keeps the grey "unchanged" text.
                    if (tre<0&&d.Progress>0)
                    {
                        trt = $"[color=#006B12]{GameDefine.Time2String((d.Progress ) / -tre)}后痊愈[/color]";
                    }

                    // A running treatment, and below it a pill effect on this label, are noted.
                    // Outside real mode each adds a warning while TreatValue is zero or above and
                    // progress is at most 1.
                    if (d.TreatDuration>0)
                    {
                        trt += $"\n已治疗(剩余:{d.TreatDuration:N0}s)";
                        if (tre >= 0 && d.Progress <= 1 && !World.Instance.IsRealMode)
                        {
                            trt+=$"\n[color=#D06508]治疗效果不好或自身恢复力太差，请提高治疗效果或自身恢复力。[/color]";
                        }
                    }
                
                    if (npc.PropertyMgr.BodyData.GetDamageLableTreat(d.def.Lable) != 0)
                    {
                        trt+=$"\n丹药生效中";
                        if (tre >= 0 && d.Progress <= 1 && !World.Instance.IsRealMode)
                        {
                            trt+=$"\n[color=#D06508]药效不足或自身恢复力太差，请使用更好的药物或提高自身恢复力。[/color]";
                        }
                    }
                    // Index 4 shows the raw TreatValue to four decimals beside the progress
                    // percent, and index 5 shows the source or nothing.
                    m=string.Format("影响:{0:N2}%\n程度:{1:N2}%({4:N4})\n疼痛:{2}\n趋势:{3}\n{5}",
                        d.GetValue() * 100,
                        d.Progress*100,
                        d.def.Pain,
                        trt,
                        tre,
                        d.From!=null?$"来自:{d.From}":null);

                    // Injuries whose label lies between Fa and InnerFlag_End get an extra note
                    // outside real mode.
                    if (d.def.Lable>g_emDamageLable.Fa
                        &&d.def.Lable<g_emDamageLable.InnerFlag_End
                        &&!World.Instance.IsRealMode)
                    {
                        m+="\n[color=#9e6404]内门伤害只能靠服用对应的丹药才能治疗[/color]";
                    }
                }
                
                
                
                mes+=$"{m}"+"\n-\n";
            }
            return mes;
        }

        private string GetTooptip(FairyGUI.GObject obj)
        {
            UI_DamageInfoListItem item = obj as UI_DamageInfoListItem;
            NpcBodyData.NpcDamage d = item.data as NpcBodyData.NpcDamage;
            return string.Format("{0:N2}%({1:N2}%)\n疼痛:{2}", d.GetValue() * 100, d.Progress * 100, d.def.Pain);
        }
        
    }
}
