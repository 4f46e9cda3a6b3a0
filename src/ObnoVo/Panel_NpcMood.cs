/*
 * Shows a character's mood in two parts. OnUpdate runs every frame, copying the real and current
 * mood values into a bar and setting a direction index by comparing them. UpdateData rebuilds the
 * list of mood entries through a ListFix, whose ItemDid callback supplies each row's name, total
 * value and list of source moods. It also colours each row and attaches a tooltip built from those
 * moods. The ModifierMood event reruns UpdateData for the stored Npc only. OnUpdate needs
 * UpdateData to have set npc first.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    /// <summary>
    /// 小人心情面板
    /// </summary>
    public class Panel_NpcMood : Panel_Base
    {
        private UI_Panel_NpcMood Panel;
        private Npc npc;
        public Panel_NpcMood(UI_Panel_NpcMood p)
        {
            this.Panel = p;
        }

        public override void OnShow(object[] objs = null)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.ModifierMood, UpdateMood);
        }

        public override void OnHide()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.ModifierMood, UpdateMood);
        }

        public override void OnUpdate(float dt)
        {
            Panel.m_n76.value = npc.PropertyMgr.MoodData.RealMoodValue;
            Panel.m_n76.m_Flag.value = npc.PropertyMgr.MoodData.CurMoodValue;
            Panel.m_n76.tooltips = string.Format("{0}({1})", npc.PropertyMgr.MoodData.RealMoodValue, npc.PropertyMgr.MoodData.CurMoodValue);
            // Current below real selects index 1, equal selects 0, and above selects 2.
            if (npc.PropertyMgr.MoodData.CurMoodValue < npc.PropertyMgr.MoodData.RealMoodValue)
            {
                Panel.m_n76.m_Dir.selectedIndex = 1;
            }
            else if (npc.PropertyMgr.MoodData.CurMoodValue == npc.PropertyMgr.MoodData.RealMoodValue)
            {
                Panel.m_n76.m_Dir.selectedIndex = 0;
            }
            else
            {
                Panel.m_n76.m_Dir.selectedIndex = 2;
            }
        }

        private void UpdateMood(Thing t, object[] objs)
        {
            Npc n = t as Npc;
            if (n != npc)
                return;
            UpdateData(npc);
        }

        public void UpdateData(Npc n)
        {
            npc = n;
            Panel.m_n77.RemoveChildrenToPool();
            //心情
            ListFix listFix = new ListFix(true);
            bool needHelp = false;
            //合并相同类型心情
            foreach (var pair in npc.PropertyMgr.MoodData.MoodList)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    var m = pair.Value[j];
                    NpcMoodDef d = m.def;
                    // Each entry is weighted by its place j within its group: max(Stack,1) × Value
                    // × StackRatio^j. With Value -5, Stack 2 and StackRatio 0.5, j = 0 gives -10
                    // and j = 1 gives -5. A Stack of 0 counts as 1.
                    listFix.AddItem(d.DisplayName,Mathf.Max(m.Stack,1)* d.Value *Mathf.Pow(d.StackRatio,j), null, m);

                    // The check uses the definition's unscaled Value, and the help is shown once
                    // after the loop however many moods match.
                    if (d.Group == "Temperature" && d.Value <= -25)
                    {
                        needHelp = true;
                    }
                }
            }
            if (needHelp)
            {
                UILogicMgr.Instance.ShowMiniHelp(22, true);
            }
           
            listFix.ItemDid((string name, float value, string des, List<object> d) =>
            {
                UI_InfoListItem i = Panel.m_n77.AddItemFromPool() as UI_InfoListItem;
                // Rows default to mode 0; totals of -10 or less use mode 3 and totals of 10 or
                // more use mode 4.
                i.m_Mode.selectedIndex = 0;
                if(value < 0f)
                {
                    if (value <= -10f)
                    {
                        i.m_Mode.selectedIndex = 3;//心情坏掉了
                    }
                }
                else if(value > 0f)
                {
                    if (value >= 10f)
                    {
                        i.m_Mode.selectedIndex = 4;//心情很好
                    }
                }
                // A "+" is added for zero and positive totals, while negatives carry their own
                // minus. N0 rounds, so 7.6 shows "+8".
                i.title = string.Format("{0}{1}{2:N0}", name, value >= 0 ? "+" : string.Empty, value);
                i.SetTooltip(GetTip, d);
            });
        }
        // <summary>
        // 心情面板tip
        // </summary>
        string GetTip(GObject gobj, object obj)
        {
            // Moods with a positive Duration append their description and remaining time. A mood
            // without one sets tips to its own description, dropping text gathered from earlier
            // moods in the list.
            List<object> v = obj as List<object>;
            string tips = string.Empty;
            foreach (var m in v)
            {
                NpcMoodMgr.NpcMood mood = m as NpcMoodMgr.NpcMood;
                NpcMoodDef d = mood.def;
                string des = GameDefine.GetFixedStory(npc, d.Desc, null, mood.ExDesc,null);
                if (d.Duration > 0)
                {
                    // Remaining time is Duration × 600 minus KeepTime, formatted by Time2String.
                    string dur = string.Format("\n剩余: {0}", GameDefine.Time2String(d.Duration * 600 - mood.KeepTime));
                    des += dur;
                    tips += (des + "\n\n");
                }
                else
                {
                    tips = des;
                }
            }
            return tips;
        }
    }
}
