/*
 * A window that lets one Npc spend TreeExp on three kinds of upgrades: esoterica items equipped on
 * the npc, levels of the five skills in AddSkills, and nodes of the skill tree for the npc's
 * current Gong. ShowTree stores the npc and opens the window. OnShowUpdate rebuilds every list
 * through UpdateDate and subscribes to equipment and esoterica events, and OnHide removes those
 * subscriptions. While the window is shown, OnUpdate refreshes the same lists in place once per
 * accumulated second. Each click handler goes on only for button state 0, asks for confirmation,
 * applies a learning call on Practice and then calls OnShowUpdate to rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using UnityEngine;

public class Wnd_SkillTree : Window
{
    public static Wnd_SkillTree Instance {
        get {return UILogicMgr.GetWindow<Wnd_SkillTree>(); }
    }
    UI_WindowSkillTree UIInfo;

    Npc npc;

    protected override void OnInit()
    {
        UIInfo = UI_WindowSkillTree.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        // Each row of m_tree holds a list m_n144 of node buttons, and all of them share
        // OnClickItem. foldInvisibleItems is off, so hidden nodes still take their layout slots;
        // UpdateDate addresses nodes by child index.
        foreach (UI_SkillTreeRow r in UIInfo.m_tree.GetChildren())
        {
            r.m_n144.foldInvisibleItems = false;
            r.m_n144.onClickItem.Add(OnClickItem);
        }

        UIInfo.m_workskill.onClickItem.Add(OnClickSkillItem);
        UIInfo.m_equptskill.onClickItem.Add(OnClickEquptItem);

        Center();
    }

    /// <summary>
    /// Seconds added up by OnUpdate since the last in-place refresh; it is reset to 0 after each
    /// refresh, which happens once it reaches 1.
    /// </summary>
    float latupdatedate;
    /// <summary>
    /// Sets npc first because ShowOrUpdate leads to OnShowUpdate, and UpdateDate reads npc to build
    /// every list.
    /// </summary>
    public void ShowTree(Npc n)
    {
        npc = n;
        ShowOrUpdate();
        UIInfo.m_frame.title = string.Format("秘籍参悟({0})", npc.GetName());
    }

    /// <summary>
    /// Entry i is shown by child i of m_workskill with icon skillicons[i], so skillicons needs at
    /// least as many entries as this list has.
    /// </summary>
    List<g_emNpcSkillType> AddSkills = new List<g_emNpcSkillType>() {  g_emNpcSkillType.Fabao,
        g_emNpcSkillType.FightSkill, g_emNpcSkillType.Barrier, g_emNpcSkillType.Medicine, g_emNpcSkillType.Manual
   };

    string[] skillicons = new string[] {
    "res/Sprs/ui/icon_jichuyujian",
    "res/Sprs/ui/icon_jichushufa",
    "res/Sprs/ui/icon_jichuhuti",
    "res/Sprs/ui/icon_jichuliandan",
    "res/Sprs/ui/icon_jichulianqi"
       };

    /// <summary>
    /// Only buttons in state 0 respond, and only for a player-owned npc that is not a visitor. The
    /// confirmed cost is GetTreeExpNeed(Difficulty), the same figure UpdateDate used to choose the
    /// state.
    /// </summary>
    private void OnClickEquptItem(EventContext context)
    {
        UI_BntSkillTree sender = context.data as UI_BntSkillTree;
        ItemThing thing = sender.data as ItemThing;
        if (sender.m_State.selectedIndex != 0)
            return;
        if (!npc.IsPlayerThing || npc.IsVistor)
            return;
        EsotericaData data = EsotericaMgr.Instance.GetEsoterica(thing.EsotericaID);
        float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(data.Difficulty);
        // The callback commits only when the result string is "1"; any other answer leaves the npc
        // unchanged.
        Wnd_Message.Show(string.Format("确定要消耗{0:F0}点参悟值领悟{1}么？\n这将消耗掉这本秘籍。", exp, data.DisplayName), 2, (rs) =>
        {
            if (rs == "1")
            {
                // When World.Instance.NewBee is set, task 23 is reported to TeachMgr; the other
                // two click handlers do the same.
                if(World.Instance.NewBee)
                    TeachMgr.Instance.FinishTask(23);
                npc.PropertyMgr.Practice.LearnTreeEquptNode(thing);

                // Rebuilds every list so the changed TreeExp and learned state appear at once.
                OnShowUpdate();
            }
        });
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        UILogicMgr.Instance.ShowMiniHelp(39, true);
        // Passing false empties the equipped list back to the pool and rebuilds it, instead of
        // reusing buttons by position.
        UpdateDate(false);

        EventMgr.Instance.RegisterEvent(g_emEvent.EquipUpdate, OnEquipUpdate);
        EventMgr.Instance.RegisterEvent(g_emEvent.EsotericaChanged, OnEquipUpdate);
    }

    /// <summary>
    /// Fills four areas from the npc's data: m_equptskill with equipped esoterica and then learned
    /// esoterica, the m_workskill skill buttons, the tree rows of the npc's Gong, and the TreeExp
    /// label. With updatevalue false every m_equptskill button comes fresh from the pool. With
    /// true, existing children are reused by position c and only extra ones are pulled from the
    /// pool, so the once-a-second refresh does not recreate buttons.
    /// </summary>
    private void UpdateDate(bool updatevalue = false)
    {
        if (!updatevalue)
            UIInfo.m_equptskill.RemoveChildrenToPool();
        int c = 0;
        // Walks equipment slots from Tool1 up to but not including MaxType; empty slots and
        // non-esoterica items add no button.
        for (g_emEquipType type = g_emEquipType.Tool1; type< g_emEquipType.MaxType; type ++)
        {
            ItemThing thing = npc.GetEquip(type);
            if (thing == null)
                continue;
            if (!thing.IsEsoterica)
                continue;
            EsotericaData data = EsotericaMgr.Instance.GetEsoterica(thing.EsotericaID);

            UI_BntSkillTree btn = null;

            if (!updatevalue)
                btn = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
            else
            {
                // c counts the buttons placed so far in this call across both loops, so the n-th
                // entry reuses child n.
                if (c < UIInfo.m_equptskill.numItems)
                    btn = UIInfo.m_equptskill.GetChildAt(c) as UI_BntSkillTree;
                else
                    btn = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
            }
            c++;
            btn.title = data.DisplayName;
            EsoteriacDef def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);

            float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(data.Difficulty);
            string tip = string.Format("提高道行: {0}\n", data.Difficulty);
            tip += "秘籍内容:\n";
            btn.m_icon.url = def.GetIcon();
            // StarLevel is clamped to 0..2 before picking the m_Level page, so a StarLevel of 5
            // shows page 2.
            btn.m_Level.selectedIndex = Mathf.Clamp(def.StarLevel, 0, 2);
            // State 0 (learnable) needs all four conditions: enough TreeExp for the difficulty's
            // cost, GLevel not above GongStateLevel, CheckDaoHang passing for the difficulty, and
            // a living npc. Otherwise the state is 1. An esoterica the npc has already learned is
            // switched to state 2 regardless.
            btn.m_State.selectedIndex = exp <= npc.PropertyMgr.Practice.TreeExp
            && data.GLevel <= npc.PropertyMgr.Practice.GongStateLevel 
            && npc.PropertyMgr.Practice.CheckDaoHang(data.Difficulty)
             &&!npc.IsDeath? 0 : 1;
            if (npc.PropertyMgr.Practice.CheckIsLearnedEsoteric(data.Name))
            {
                btn.m_State.selectedIndex = 2;
            }

            // The tip is built bottom-up: this body comes first and each later check prepends a
            // line. From the top, the final order is the dao-level limit warning, the required
            // realm, the cost against TreeExp, then the difficulty line and the description.
            tip += string.Format("[{2}]\n<font color=#9e6404>{0}</font>\n{1}", GameDefine.GetFixedStory(null, def.GetEffectDesc(data)), data.Desc, data.DisplayName);

            // An unmet requirement has its line wrapped in red color tags; a met one is plain.
            if (exp> npc.PropertyMgr.Practice.TreeExp)
            {
                tip = string.Format("[color=#ff0000]参悟值：{0:F0}/{1:F0}[color]\n{2}", exp, npc.PropertyMgr.Practice.TreeExp, tip);
            }
            else
            {
                tip = string.Format("参悟值：{0:F0}/{1:F0}\n{2}", exp, npc.PropertyMgr.Practice.TreeExp, tip);
            }

            if (data.GLevel > npc.PropertyMgr.Practice.GongStateLevel)
            {
                tip = string.Format("[color=#ff0000]所需境界：{0}[color]\n{1}", GameDefine.GongStageLevelTxt[data.GLevel], tip);
            }
            else
            {
                tip = string.Format("所需境界：{0}\n{1}", GameDefine.GongStageLevelTxt[data.GLevel], tip);
            }
            if (!npc.PropertyMgr.Practice.CheckDaoHang(data.Difficulty))
            {
                tip = string.Format("[color=#ff0000]已达到道行上限[color]\n{0}", tip);
            }

            btn.tooltips = tip;
            // The ItemThing is stored on the button so OnClickEquptItem can read its EsotericaID.
            btn.data = thing;
        }

        // Learned esoterica from Practice.EsotericaList follow the equipped ones in the same list
        // and are always state 2; templates with Hide above 0 are skipped.
        if(npc.PropertyMgr.Practice.EsotericaList!=null)
        foreach(string name in npc.PropertyMgr.Practice.EsotericaList)
        {
                EsotericaData data = EsotericaMgr.Instance.GetEsoterica(name);
            EsoteriacDef def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);
            if (def.Hide > 0)
                continue;
            UI_BntSkillTree btn = null;

            if (!updatevalue)
                btn = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
            else
            {
                if (c < UIInfo.m_equptskill.numItems)
                    btn = UIInfo.m_equptskill.GetChildAt(c) as UI_BntSkillTree;
                else
                    btn = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
            }
            c++;
            btn.m_icon.url = def.GetIcon();
            btn.m_Level.selectedIndex = Mathf.Clamp(def.StarLevel, 0, 2);
            btn.m_State.selectedIndex = 2;
            btn.title = data.DisplayName;
            string tip = "[color=#0000FF]已参悟[/color]\n";
            tip += string.Format("提高道行: {0}\n", data.Difficulty);

            tip += string.Format("[{2}]\n所需境界:{3}\n<font color=#9e6404>{0}</font>\n{1}", GameDefine.GetFixedStory(null, def.GetEffectDesc(data)), data.Desc, data.DisplayName, GameDefine.GongStageLevelTxt[data.GLevel]);
             btn.tooltips = tip;
        }
            
        // Child i of m_workskill is read directly rather than pooled, so the list must already
        // hold at least AddSkills.Count children.
        for (int i = 0; i < AddSkills.Count; i++)
        {
            UI_BntSkillTree btn = UIInfo.m_workskill.GetChildAt(i) as UI_BntSkillTree;
            int lv = npc.PropertyMgr.SkillData.GetSkillLevel(AddSkills[i]);
            btn.title = string.Format("{0}({1})", GameDefine.GetSkillName(AddSkills[i], npc.IsDisciple), lv);
            btn.data = AddSkills[i];
            btn.m_icon.url = skillicons[i];

            string tip = GameDefine.GetSkillDesc(AddSkills[i], npc);
            // At level 20 or more the button is state 2 and keeps only the base skill description.
            if (lv >= 20)
            {
                btn.m_State.selectedIndex = 2;
            }
            else
            {
                // The next level's tier is ceil((lv+1)/5). Levels 0–4 give tier 1 and levels 5–9
                // give tier 2, up to tier 4 for levels 15–19. For example, lv 7 gives ceil(8/5) =
                // 2. The tier drives both the cost and the dao-level check.
                int c_lv = Mathf.CeilToInt((lv + 1) / 5.0f);
                float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(c_lv);

                // A GetSkillLove value of 1 multiplies the cost by 0.71 and a value of 2
                // multiplies it by 0.33; any other value leaves it unchanged. For example, a base
                // cost of 300 becomes 213 or 99.
                int k = npc.PropertyMgr.SkillData.GetSkillLove(AddSkills[i]);

                if (k == 1)
                    exp *= 0.71f;
                if (k == 2)
                    exp *= 0.33f;

                // OnClickSkillItem repeats this cost computation for its confirmation text.
                btn.m_State.selectedIndex = exp <= npc.PropertyMgr.Practice.TreeExp && !npc.IsDeath 
                    && npc.PropertyMgr.Practice.CheckDaoHang(c_lv)
                    ? 0 : 1;
                if (btn.m_State.selectedIndex == 1)
                {
                    // Format item {3} is the tier c_lv, shown as the dao-level gain.
                    tip = string.Format("[color=#ff0000]下一级参悟值：{0:F0}/{1:F0}[color]\n提高道行: {3}\n{2}", exp, npc.PropertyMgr.Practice.TreeExp, tip,c_lv);
                }
                else
                {
                    tip = string.Format("下一级参悟值：{0:F0}/{1:F0}\n提高道行: {3}\n{2}", exp, npc.PropertyMgr.Practice.TreeExp, tip, c_lv);
                }

                if (!npc.PropertyMgr.Practice.CheckDaoHang(c_lv))
                    tip = string.Format("[color=#ff0000]已达到道行上限[color]\n{0}", tip);
            }

            btn.tooltips = tip;
        }
        
        // Nodes come from the definition list of the npc's current Gong, looked up by name. A null
        // list leaves every node hidden after the reset below.
        string gongname = npc.PropertyMgr.Practice.Gong.Name;
        List<string> unitlist = PracticeMgr.Instance.SkillTree.GetGongTree(gongname);

        int index = 0;

        //重置全部
        foreach (UI_SkillTreeRow row in UIInfo.m_tree.GetChildren())
        {
            // Row index starts at 0, so rows at or beyond GongStateLevel are grayed. With
            // GongStateLevel 2, rows 0 and 1 stay normal and rows 2 onward turn gray.
            row.m_n144.foldInvisibleItems = false;
            row.grayed = (int)npc.PropertyMgr.Practice.GongStateLevel <= index;
            foreach (UI_BntSkillTree k in row.m_n144.GetChildren())
            {
                // Every node is hidden and its data cleared, so a node missing from the current
                // Gong's list stays hidden with no definition attached.
                k.visible = false;
                k.data = null;
            }
            index++;
        }

        if(unitlist!=null)
        foreach(string name in unitlist)
        {
            NpcSkillTreeDef def = PracticeMgr.Instance.SkillTree.GetDef(name);

            // def.Level is 1-based and picks the row, and def.Index picks the slot within it.
            // Level 1 with Index 3 is child 3 of row 0.
            UI_SkillTreeRow row = UIInfo.m_tree.GetChildAt((int)def.Level - 1) as UI_SkillTreeRow;
                
            UI_BntSkillTree btn = row.m_n144.GetChildAt(def.Index) as UI_BntSkillTree;
            btn.visible = true;

                // Mode 0 is a node tied to the esoterica named by def.Esoteriac and takes its star
                // level and icon from that template. Mode 1 has no esoterica, and OnClickItem
                // ignores it. If the system esoterica is missing, an error is logged and the
                // button keeps whatever icon and level it already had.
                btn.m_Mode.selectedIndex = string.IsNullOrEmpty(def.Esoteriac) ? 1 : 0;
                if (btn.m_Mode.selectedIndex == 0)
                {
                    EsotericaData data = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
                    if(data==null)
                    {
                        KLog.Err("cant find esoterica:" + def.Esoteriac);
                    }
                    else
                    {
                        EsoteriacDef eso_def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);
                        btn.m_Level.selectedIndex = eso_def.StarLevel;
                        btn.m_icon.url = eso_def.GetIcon();
                    }
                }

                btn.data = def;
                btn.title = def.DisplayName;

                // def.Line controls which connector graphics this node shows; see UpdateUniteLine.
                UpdateUniteLine(btn, def.Line);

            if (btn.m_Mode.selectedIndex == 0)
            {
                // GetTip builds the tooltip text when it is requested and reads the state set just
                // below.
                btn.SetTooltip(GetTip, null);
                // A result of 0 maps to state 2, the learned look used elsewhere; a negative
                // result maps to state 1 and a positive one to learnable state 0.
                int cl = npc.PropertyMgr.Practice.CheckTreeUnitCanLearn(name);
                if (cl == 0)
                {
                    btn.m_State.selectedIndex = 2;
                }
                else if (cl < 0)
                    btn.m_State.selectedIndex = 1;
                else
                    btn.m_State.selectedIndex = 0;
            }
            else
            {
                btn.SetTooltip(null);
            }
            }


        UIInfo.m_n155.text = string.Format("参悟值：{0:F0}",npc.PropertyMgr.Practice.TreeExp);
    }
    /// <summary>
    /// Events for any other thing are ignored; for this npc the lists are rebuilt with updatevalue
    /// false.
    /// </summary>
    private void OnEquipUpdate(Thing t, params object[] objs)
    {
        if (t != npc)
            return;

        UpdateDate();
    }
    /// <summary>
    /// Builds the tooltip of a mode-0 tree node from its NpcSkillTreeDef and the system esoterica
    /// it names. A node not in state 2 shows its cost against TreeExp, then the effect, the
    /// template description and, in red, the text from GetTreeUnitCanLearnString. A learned node
    /// shows the esoterica's own description and effect. Units listed in MutexUnit appear by
    /// display name between the two parts.
    /// </summary>
    private string GetTip(GObject gobj, object obj)
    {
        UI_BntSkillTree t = gobj as UI_BntSkillTree;
        NpcSkillTreeDef data = gobj.data as NpcSkillTreeDef;
        EsotericaData edata = EsotericaMgr.Instance.GetSysEsoterica(data.Esoteriac);
        EsoteriacDef eso_def = EsotericaMgr.Instance.GetEsotericaTemplate(edata.TID);

        string tip=string.Empty;
        if (t.m_State.selectedIndex != 2)
            tip = string.Format("[{2}]\n参悟值：{0:F0}/{1:F0}", npc.PropertyMgr.Practice.GetTreeExpNeed(data), npc.PropertyMgr.Practice.TreeExp, edata.DisplayName);
        else
        {
            tip = string.Format("[color=#0000FF]已参悟[/color][{0}]", edata.DisplayName);
        }


        tip += string.Format("\n提高道行: {0}",edata.Difficulty);
        if(data.MutexUnit!=null && data.MutexUnit.Count>0)
        {
            tip = string.Format("{0}\n[color=#9e6404]不能共存：[/color]", tip);
            foreach (string e in data.MutexUnit)
            {
                tip = tip + PracticeMgr.Instance.SkillTree.GetDef(e).DisplayName+" ";
            }
            tip += "\n";
        }

        if (t.m_State.selectedIndex != 2)
            return string.Format(tip + "\n{2}\n{0}\n[color=#ff0000]{1}[/color]", GameDefine.GetFixedStory(null, eso_def.GetEffectDesc(edata)), npc.PropertyMgr.Practice.GetTreeUnitCanLearnString(data.Name),eso_def.Desc);
        else
            return string.Format(tip + "\n{0}\n{1}", 
                edata.Desc,
                GameDefine.GetFixedStory(null, eso_def.GetEffectDesc(edata)));
    }
    /// <summary>
    /// line is a comma-separated list matched by position to connectors m_B0–m_B3 and then
    /// m_S0–m_S3. "0" leaves a connector hidden, "1" shows it with arrow page 0, and any other
    /// value shows it with page 1. For example, "1,0,2" shows m_B0 on page 0 and m_B2 on page 1.
    /// All connectors are hidden first, so an empty string clears them.
    /// </summary>
    private void UpdateUniteLine(UI_BntSkillTree unit,string line)
    {
        List<UI_TreeLine> lines = new List<UI_TreeLine>()
        {
            unit.m_B0,
            unit.m_B1,
            unit.m_B2,
            unit.m_B3,
            unit.m_S0,
            unit.m_S1,
            unit.m_S2,
            unit.m_S3,
         };

        foreach (UI_TreeLine l in lines)
            l.visible = false;

        if (string.IsNullOrEmpty(line))
            return;
        
        string[] p = line.Split(',');
        for(int i=0;i<p.Length;i++)
        {
            string j = p[i];
            if(j!="0")
            {
                lines[i].visible = true;
                lines[i].m_Arraw.selectedIndex = j == "1" ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// Goes on only for state 0 and a player-owned npc that is not a visitor. It recomputes the
    /// same discounted cost as UpdateDate for the confirmation text, then raises the skill by one
    /// level through LearnTreeSkillNode.
    /// </summary>
    private void OnClickSkillItem(EventContext context)
    {
        UI_BntSkillTree btn = context.data as UI_BntSkillTree;
        g_emNpcSkillType skill = (g_emNpcSkillType)btn.data;

        if (btn.m_State.selectedIndex != 0)
            return;
        if (!npc.IsPlayerThing || npc.IsVistor)
            return;
        int lv = npc.PropertyMgr.SkillData.GetSkillLevel(skill);
        float exp = npc.PropertyMgr.Practice.GetTreeExpNeed
            (Mathf.CeilToInt((lv+1) / 5.0f));
        int k = npc.PropertyMgr.SkillData.GetSkillLove(skill);

        if (k == 1)
            exp *= 0.71f;
        if (k == 2)
            exp *= 0.33f;

        Wnd_Message.Show(string.Format("确定要消耗{0:F0}点参悟值提高{1}等级么？", exp, GameDefine.GetSkillName(skill, true)), 2, (rs) =>
        {
            if (rs == "1")
            {
                if (World.Instance.NewBee)
                    TeachMgr.Instance.FinishTask(23);
                npc.PropertyMgr.Practice.LearnTreeSkillNode(skill, 1);
                // lv was read before learning, so lv+1 is the new level shown in the success
                // message.
                Wnd_Message.Show(string.Format("成功将{0}提升到{1}级！", GameDefine.GetSkillName(skill, true), lv+1), 1, null, true, "参悟");

                OnShowUpdate();
            }
        });
    }
    /// <summary>
    /// Only esoterica nodes (mode 0) in learnable state 0 go on. The cost is GetTreeExpNeed(tree),
    /// the same figure GetTip shows. Here LearnTreeNode runs before the NewBee task report.
    /// </summary>
    private void OnClickItem(EventContext context)
    {
        UI_BntSkillTree btn = context.data as UI_BntSkillTree;
        NpcSkillTreeDef tree = btn.data as NpcSkillTreeDef;

        if (btn.m_Mode.selectedIndex != 0)
            return;

        if (btn.m_State.selectedIndex != 0 )
            return;
        if (!npc.IsPlayerThing || npc.IsVistor)
            return;
        Wnd_Message.Show(string.Format("确定要消耗{0:F0}点参悟值参悟{1}么？", npc.PropertyMgr.Practice.GetTreeExpNeed(tree), tree.DisplayName), 2, (rs) =>
        {
            if (rs == "1")
            {
                npc.PropertyMgr.Practice.LearnTreeNode(tree);

                if (World.Instance.NewBee)
                    TeachMgr.Instance.FinishTask(23);
                OnShowUpdate();
            }
        });
        
    }

    /// <summary>
    /// Nothing happens while the window is hidden or MainManager is not running, so that time does
    /// not count toward the refresh.
    /// </summary>
    protected override void OnUpdate()
    {
        if(!isShowing || !MainManager.Instance.Runing)
            return;
        latupdatedate += Time.deltaTime;
        if(latupdatedate >= 1)
        {
            // The in-place refresh keeps existing buttons and updates their states as TreeExp or
            // realm change while the window stays open.
            UpdateDate(true);
            latupdatedate = 0;
        }
        base.OnUpdate();
    }
    /// <summary>
    /// Calls RefuseTreeActive on the npc's Practice and removes both event handlers added in
    /// OnShowUpdate.
    /// </summary>
    protected override void OnHide()
    {
        npc.PropertyMgr.Practice.RefuseTreeActive();

        EventMgr.Instance.RemoveEvent(g_emEvent.EquipUpdate, OnEquipUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.EsotericaChanged, OnEquipUpdate);
    }
}
