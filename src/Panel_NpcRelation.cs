/*
 * Shows the relationship between two NPCs: a live value with its direction of change, and a list
 * of favour labels with tooltips. UpdateData stores both NPCs and builds the label list; OnUpdate
 * refreshes the value readout on every update, and between OnShow and OnHide a favour event for
 * the first NPC rebuilds the list.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Panel_NpcRelation : Panel_Base
{
    public UI_Panel_NpcFavour Panel;

    private Npc npc;
    private Npc him;

    public Panel_NpcRelation(UI_Panel_NpcFavour p)
    {
        Panel = p;
        // m_n106 is virtual; ClearMemery empties it by setting its item count to zero.
        Panel.m_n106.SetVirtual();
    }

    public void ClearMemery()
    {
        Panel.m_n106.numItems = 0;
    }

    public void UpdateValue(Npc me, Npc him)
    {
        var re = me.PropertyMgr.RelationData.GetRelationData(him);
        if (re == null) return;
        Panel.m_n93.m_value.text = re.Value.ToString();
        // Offset by 100 against the 200 maximum set in UpdateData, so a value of -100 sits at 0
        // and 0 sits at the midpoint.
        Panel.m_n93.m_Flag.value = re.Value + 100f;
        // The tooltip rate is CurValue times 0.0033 per second: CurValue 300 shows 0.99.
        Panel.m_n93.tooltips = string.Format("{0}({1}/s)", re.Value, re.CurValue * 0.0033f);

        // Direction index: 0 for no change, 1 for falling, 2 for rising.
        if (re.CurValue == 0)
        {
            Panel.m_n93.m_Dir.selectedIndex = 0;
        }
        else if (re.CurValue < 0)
        {
            Panel.m_n93.m_Dir.selectedIndex = 1;
        }
        else if (re.CurValue > 0)
        {
            Panel.m_n93.m_Dir.selectedIndex = 2;
        }
    }


    /// <summary>
    /// Both NPCs are stored before the null check, so OnUpdate and the tooltips use whatever pair
    /// was passed last, even if the list stays empty.
    /// </summary>
    public void UpdateData(Npc me, Npc h)
    {
        npc = me;
        him = h;

        Panel.m_n108.RemoveChildrenToPool();
        if (me == null)
            return;
        var re = me.PropertyMgr.RelationData.GetRelationData(him);
        if (re == null) return;
        Panel.m_n93.m_Small.selectedIndex = 2;
        Panel.m_n93.m_Flag.max = 200d;
        ListFix listFix = new ListFix(true);
        foreach (var item in re.FavourLables)
        {
            NpcFavourDef def = NpcMgr.Instance.GetFavourDef(item.Key);
            // Each label's definition is resolved against the current relationship value, so the
            // same key can show a different name and value as the relationship changes.
            NpcFavourDef realDef = def.GetRealDef(re.Value);
            for (int i = 0; i < item.Value.Count; i++)
            {
                var kv = item.Value[i];
                listFix.AddItem(GameDefine.GetFixedStory(npc, realDef.DisplayName, him, kv.ExTxt), realDef.Value, null, kv);
            }
        }
        listFix.ItemDid((string name, float value, string id, List<object> ds) =>
        {
            UI_NpcInfoListItem ts = null;
            NpcRelation.NpcRelationData.FavourLable kv = ds[0] as NpcRelation.NpcRelationData.FavourLable;
            ts = Panel.m_n108.AddItemFromPool() as UI_NpcInfoListItem;
            // Mode and tooltip come from the first label in the entry's data; timed labels
            // (Duration above 0) use mode 0.
            ts.m_Mode.selectedIndex = kv.def.Duration > 0 ? 0 : 1;
            ts.text = $"{name} {(value > 0 ? "+" : string.Empty)}{value}";
            ts.SetTooltip(GetTip, ds);
        }, (d) =>
          {
              // Returns -1000 when the entry's value minus its first label's duration is zero or
              // less, otherwise 0.
              return d.Value.value - (d.Value.datas[0] as NpcRelation.NpcRelationData.FavourLable).def.Duration <= 0 ? -1000 : 0;
          });
    }

    /// <summary>
    /// Builds one description block for each label in the entry, separated by a dashed line.
    /// </summary>
    private string GetTip(GObject gobj, object obj)
    {
        List<object> ds = obj as List<object>;
        string tip = string.Empty;
        foreach (var kv in ds)
        {

            NpcRelation.NpcRelationData re = npc.PropertyMgr.RelationData.GetRelationData(him);
            NpcFavourDef def = (kv as NpcRelation.NpcRelationData.FavourLable).def;
            NpcFavourDef realDef = def.GetRealDef(re.Value);
            string s = GameDefine.GetFixedStory(npc, realDef.Desc, him, (kv as NpcRelation.NpcRelationData.FavourLable).ExTxt);
            if (def.Duration > 0)
            {
                // Remaining time is Duration × 600 minus KeepTime: a duration of 2 with KeepTime
                // 300 leaves 900.
                s += $"\n剩余:{GameDefine.Time2String(def.Duration * 600 - (kv as NpcRelation.NpcRelationData.FavourLable).KeepTime, false)}";
            }
            tip += s + "\n--\n";
        }
        return tip;
    }

    public override void OnShow(object[] objs = null)
    {
        EventMgr.Instance.RegisterEvent(g_emEvent.ModifierFavour, UpdateFavour);
    }

    public override void OnHide()
    {
        EventMgr.Instance.RemoveEvent(g_emEvent.ModifierFavour, UpdateFavour);
    }

    public override void OnUpdate(float dt)
    {
        if (npc != null && him != null)
            UpdateValue(npc, him);
    }

    private void UpdateFavour(Thing t, object[] objs)
    {
        if (t != npc)
            return;
        UpdateData(npc, him);
    }
}
