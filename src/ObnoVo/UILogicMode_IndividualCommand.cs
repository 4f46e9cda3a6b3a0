/*
 * Implements the UI logic mode in which the player clicks a map grid to give one owner, or a list
 * of owners, a targeted order. OnModeEnter decodes the argument array into owner, command type,
 * parameter, command name, skip flag and magic name. OnModeStep reports hover changes, and
 * OnClickMap checks the click and calls Apply, which finds a target through the GetNpc, GetItem,
 * GetBuilding and GetAnyThing helpers and issues commands, jobs, produce orders or windows. Types
 * with no case in Apply go to ApplyMagic. A successful Apply fires IndividualApply and returns to
 * Select mode, while a failed one keeps this mode open for another click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 单体指令：为选中的角色或建筑在地图上点选目标（攻击、施放技能、突破地点、吃/装备/上架的物品、神通的目标或地点），
    /// 点中后生成对应的命令或行为，并发出IndividualEnter/Update/Apply/Leave事件
    /// objs: (Npc|Thing|List&lt;Thing&gt;, g_emIndividualCommandType[, 参数]) 或 神通 (Thing, g_emAreaSelectType, 命令名, 标记, 神通名)
    /// </summary>
    public class UILogicMode_IndividualCommand : UILogicModeBase
    {
        public UILogicMode_IndividualCommand() : base()
        {
            Mode = g_emUILogicMode.IndividualCommand;
        }

        /// <summary>
        /// The first owner. For a list it is element 0, and it is null when the list is empty,
        /// which makes any click fall back to Select mode.
        /// </summary>
        Thing m_cOwner;
        /// <summary>
        /// Non-null only when the mode was entered with a list; Attack then makes every valid,
        /// living Npc in the list fight.
        /// </summary>
        List<Thing> m_lisOwners;
        g_emIndividualCommandType m_eType;
        /// <summary>
        /// The optional third argument of the typed form: the skill name for CastSkill, the formula
        /// name for RefiningDan, the command name for RobBody.
        /// </summary>
        object m_oParam;
        //神通
        string m_sCMD;
        /// <summary>
        /// Stored into the command's WorkParam3 by ApplyMagic.
        /// </summary>
        string m_sMagic;
        /// <summary>
        /// Zero disables the filter; otherwise GetNpc skips any Npc that carries this flag.
        /// </summary>
        g_emNpcSpecailFlag m_eCheckFlag;
        /// <summary>
        /// The last grid reported by OnModeStep. It is reset to 0 on enter, so a first hover on key
        /// 0 raises no update.
        /// </summary>
        int lastkey;

        public override void OnModeEnter(params object[] objs)
        {
            // Every field except m_eType is reset so that a command name, param, flag or magic
            // name left by an earlier use cannot leak in; both branches below set m_eType.
            m_cOwner = null;
            m_lisOwners = null;
            m_oParam = null;
            m_sCMD = null;
            m_sMagic = null;
            m_eCheckFlag = 0;
            lastkey = 0;

            // objs[0] is either a List<Thing> or a single Thing, which may be an Npc; any other
            // value leaves the owner null.
            if (objs[0] is List<Thing>)
            {
                m_lisOwners = objs[0] as List<Thing>;
                if (m_lisOwners.Count > 0)
                    m_cOwner = m_lisOwners[0];
            }
            else
            {
                m_cOwner = objs[0] as Thing;
            }

            // The typed form is (owner, command type[, param]). The other form is (owner,
            // selection kind, command name[, skip flag][, magic name]), and objs[1] is not read in
            // that form.
            if (objs[1] is g_emIndividualCommandType)
            {
                m_eType = (g_emIndividualCommandType)objs[1];
                if (objs.Length > 2)
                    m_oParam = objs[2];
                // Body robbing passes its command name as the param, so it is copied to m_sCMD for
                // Apply to use with RemoveCommand and AddCommand.
                if (m_eType == g_emIndividualCommandType.RobBodyLow || m_eType == g_emIndividualCommandType.RobBodyHigh)
                    m_sCMD = (string)m_oParam;
            }
            else
            {
                m_sCMD = (string)objs[2];
                // The flag and the magic name are optional and are read only when the array is
                // long enough to hold them.
                if (objs.Length > 3 && objs[3] is g_emNpcSpecailFlag)
                    m_eCheckFlag = (g_emNpcSpecailFlag)objs[3];
                if (objs.Length > 4)
                    m_sMagic = (string)objs[4];
                g_emIndividualCommandType t;
                // A command name that matches a g_emIndividualCommandType member routes to that
                // case in Apply. Any other name becomes _MAGICBEGIN, which no case handles, so
                // Apply falls through to ApplyMagic.
                m_eType = Enum.TryParse(m_sCMD, out t) ? t : g_emIndividualCommandType._MAGICBEGIN;
            }

            EventMgr.Instance.EventTrigger(g_emEvent.IndividualEnter, m_cOwner, m_eType);
        }

        public override void OnModeStep(int key, float dt)
        {
            // Fires only when the hovered grid changes, so holding the cursor still produces no
            // repeated IndividualUpdate events.
            if (key == lastkey)
                return;
            lastkey = key;
            EventMgr.Instance.EventTrigger(g_emEvent.IndividualUpdate, m_cOwner, m_eType, key);
        }

        public override void OnModeLeave()
        {
            // The event is raised before the owners are cleared so that listeners still receive
            // the owner.
            EventMgr.Instance.EventTrigger(g_emEvent.IndividualLeave, m_cOwner, m_eType);
            // Only the owner references are dropped; the type, param and command name stay until
            // the next OnModeEnter resets them.
            m_cOwner = null;
            m_lisOwners = null;
        }

        public override void OnDestroy()
        {
        }

        public override void OnClickMap(Vector3 v, int key, int bnt)
        {
            // Only button 0 issues the command; other buttons are ignored and the mode stays.
            if (bnt != 0)
                return;
            // A missing or invalid owner, or an invalid grid key, abandons the order and returns
            // to Select mode.
            if (m_cOwner == null || !m_cOwner.IsValid || !GridMgr.Inst.KeyVaild(key))
            {
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                return;
            }
            // A failed Apply keeps this mode open so the player can click another grid.
            if (!Apply(key))
                return;
            EventMgr.Instance.EventTrigger(g_emEvent.IndividualApply, m_cOwner, m_eType, key);
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
        }

        Map map
        {
            get { return World.Instance.map; }
        }

        /// <summary>
        /// Returns the first Npc in the grid's list that is non-null, not except, valid and not
        /// hidden, skipping any Npc with m_eCheckFlag when that flag is non-zero. It returns null
        /// when the grid has no Npc list or no Npc qualifies. Example: for [owner, hidden Npc,
        /// visible Npc] with except = owner, the visible Npc is returned.
        /// </summary>
        Npc GetNpc(int key, Npc except = null)
        {
            List<Npc> npcs = map.Things.GetNpcByKey(key);
            if (npcs == null)
                return null;
            for (int i = 0; i < npcs.Count; i++)
            {
                Npc n = npcs[i];
                if (n != null && n != except && n.IsValid && !n.IsHide)
                {
                    if (m_eCheckFlag != 0 && n.HasSpecialFlag(m_eCheckFlag))
                        continue;
                    return n;
                }
            }
            return null;
        }

        ItemThing GetItem(int key)
        {
            // An item whose FreeCount is zero or less is treated as absent.
            ItemThing item = map.Things.GetItemAtGrid(key);
            if (item == null || !item.IsValid || item.FreeCount <= 0)
                return null;
            return item;
        }

        BuildingThing GetBuilding(int key, string tag = null)
        {
            BuildingThing b = map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            if (b == null || !b.IsValid)
                return null;
            // With a tag, the building is returned only when TagData.CheckTag gives a positive
            // result for it.
            if (tag != null && b.TagData.CheckTag(tag) <= 0)
                return null;
            return b;
        }

        Thing GetAnyThing(int key, Npc except)
        {
            // The lookup order is Npc, then item, then plant, then building, and the first hit
            // wins; an Npc standing on an item is chosen over the item.
            Thing t = GetNpc(key, except);
            if (t == null)
                t = GetItem(key);
            if (t == null)
                t = map.Things.GetThingAtGrid(key, g_emThingType.Plant);
            if (t == null)
                t = GetBuilding(key);
            return t;
        }

        bool Apply(int key)
        {
            // The owner cast to Npc; it is null when the owner is some other kind of Thing.
            Npc npc = m_cOwner as Npc;
            switch (m_eType)
            {
                case g_emIndividualCommandType.Attack:
                case g_emIndividualCommandType.MulAttack:
                    {
                        // An Npc other than the owner takes precedence over a building on the same
                        // grid.
                        Thing target = GetNpc(key, npc);
                        if (target == null)
                            target = GetBuilding(key);
                        if (target == null)
                            return false;
                        // With a list, each valid, living Npc other than the target attacks, and
                        // non-Npc entries are skipped; with a single owner, FightWith is called
                        // directly.
                        if (m_lisOwners != null)
                        {
                            foreach (Thing t in m_lisOwners)
                            {
                                Npc n = t as Npc;
                                if (n != null && n != target && n.IsValid && !n.IsDeath)
                                    n.FightWith(target, true);
                            }
                        }
                        else
                        {
                            if (target == npc)
                                return false;
                            npc.FightWith(target, true);
                        }
                        return true;
                    }
                case g_emIndividualCommandType.CastSkill:
                    {
                        string skill = (string)m_oParam;
                        ObnoVo.Fight.FightSkillDef skilldef = ObnoVo.Fight.FightMgr.Instance.GetSkillDef(skill);
                        //手选单位的技能必须点中一个目标，手选点或范围的技能以点中的格子为目标
                        Thing target = null;
                        if (ObnoVo.Fight.FightDefine.SelectHelpers[skilldef.SelectType].Type == ObnoVo.Fight.g_emFightSkillTargetType.Thing)
                        {
                            // GetNpc gets no except here, so the caster's own grid can yield the
                            // caster as the target.
                            target = GetNpc(key);
                            if (target == null)
                                target = GetBuilding(key);
                            if (target == null)
                                return false;
                        }
                        npc.CastSkill(skill, target, key);
                        return true;
                    }
                case g_emIndividualCommandType.BrokenNeck:
                case g_emIndividualCommandType.BrokenGodNeck:
                    {
                        BuildingThing building = GetBuilding(key);
                        // Without a building the grid itself must be walkable; with one,
                        // walkability is not checked. In both cases CheckPath must report a path
                        // to the position.
                        if (building == null && !map.CheckGridWalkAble(key))
                            return false;
                        if (map.CheckPath(npc, key, g_emPathEndMode.OnPos) <= 0)
                            return false;
                        // Any existing BrokenNeck command is removed first so the Npc holds only
                        // the new one.
                        npc.RemoveCommand("BrokenNeck", false);
                        Command cmd = npc.AddCommand("BrokenNeck", key, building);
                        if (cmd == null)
                            return false;
                        // The job's extra argument is true only for BrokenGodNeck, which is the
                        // only difference between the two types here.
                        npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobBrokenNeck", cmd, m_eType == g_emIndividualCommandType.BrokenGodNeck));
                        EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, npc);
                        return true;
                    }
                case g_emIndividualCommandType.EatItem:
                    {
                        ItemThing item = GetItem(key);
                        // Only items that have a Food or an Elixir definition are edible here.
                        if (item == null || (item.def.Item.Food == null && item.def.Item.Elixir == null))
                            return false;
                        npc.AddCommand("EatItem", item);
                        return true;
                    }
                case g_emIndividualCommandType.EquipItem:
                    {
                        ItemThing item = GetItem(key);
                        // An item for which CheckEquipCell gives None is refused.
                        if (item == null || npc.CheckEquipCell(item) == g_emEquipType.None)
                            return false;
                        npc.AddCommand("EquipItem", item);
                        return true;
                    }
                case g_emIndividualCommandType.ItemShelf:
                case g_emIndividualCommandType.ItemShelfFabo:
                    {
                        ItemThing item = GetItem(key);
                        // ItemShelfFabo accepts only items where IsFaBao is true; ItemShelf takes
                        // any item with a free count.
                        if (item == null || (m_eType == g_emIndividualCommandType.ItemShelfFabo && !item.IsFaBao))
                            return false;
                        // One unit is added through the owner's Bag directly, so this case does
                        // not need the owner to be an Npc.
                        m_cOwner.Bag.AddBegItem(item, 1);
                        return true;
                    }
                case g_emIndividualCommandType.PaintCharm:
                    {
                        ItemThing paper = GetItem(key);
                        // Only items whose definition name begins with Item_SpellPaper count as
                        // paper.
                        if (paper == null || !paper.def.Name.StartsWith("Item_SpellPaper"))
                            return false;
                        Npc painter = npc;
                        // The window answers later, so the callback re-checks that the paper and
                        // the painter are still valid before making the charm. Apply returns true
                        // as soon as the window is shown, so the mode returns to Select before the
                        // player finishes.
                        Wnd_FuPatinter.Show((name, p, tex, notemp) =>
                        {
                            if (!paper.IsValid || !painter.IsValid)
                                return;
                            // The charm is created and added to the painter's bag, and then
                            // PaintCharm is queued with the paper and the charm's ID.
                            ItemThing charm = PracticeMgr.Instance.RandomSpellItem(paper.def.Name, name, p, -1, -1, notemp);
                            painter.Bag.AddItem(charm);
                            painter.AddCommand("PaintCharm", paper, charm.ID);
                        }, painter);
                        return true;
                    }
                case g_emIndividualCommandType.RefiningFabao:
                    {
                        ItemThing item = GetItem(key);
                        // Only items that are not yet IsFaBao can be refined, always with the
                        // FightFabao label.
                        if (item == null || item.IsFaBao)
                            return false;
                        npc.AddCommand("RefiningFabao", g_emItemLable.FightFabao, item);
                        return true;
                    }
                case g_emIndividualCommandType.RefiningDan:
                    {
                        // Needs a building tagged RefiningDan that has a ProduceMachine.
                        BuildingThing building = GetBuilding(key, "RefiningDan");
                        if (building == null || building.ProduceMachine == null)
                            return false;
                        // m_oParam is the formula name. The produced item's definition comes from
                        // the formula's ItemName, and the order records the Npc's ID as maker and
                        // the formula name as Param.
                        string danf = (string)m_oParam;
                        DanFormulaDef formula = PracticeMgr.Instance.GetDanFormulaDef(danf);
                        ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, formula.ItemName);
                        building.ProduceMachine.AddProduce(new BuildingProduce.BuildingProduceData
                        {
                            name = def.ThingName,
                            Count = formula.Count,
                            thingDef = def,
                            Maker = npc.ID,
                            Param = danf,
                        });
                        return true;
                    }
                case g_emIndividualCommandType.Teach:
                    {
                        Npc target = GetNpc(key, npc);
                        List<int> apprentices = npc.PropertyMgr.Practice.ApprenticeList;
                        List<string> eids = npc.PropertyMgr.Practice.EsotericaList;
                        // The clicked Npc must be in the teacher's apprentice list, and the
                        // teacher must know at least one esoterica.
                        if (target == null || apprentices == null || !apprentices.Contains(target.ID) || eids == null || eids.Count == 0)
                            return false;
                        List<string> names = new List<string>();
                        for (int i = 0; i < eids.Count; i++)
                        {
                            EsotericaData ed = EsotericaMgr.Instance.GetSysEsoterica(eids[i]);
                            // Falls back to the raw ID when no system esoterica matches, which
                            // keeps names index-aligned with eids.
                            names.Add(ed != null ? ed.DisplayName : eids[i]);
                        }
                        Npc teacher = npc;
                        Wnd_SelectCommon.Instance.Select(names, (rs) =>
                        {
                            // A null or empty selection does nothing. Otherwise rs[0] indexes
                            // names and therefore eids, and any earlier TeachHim command is
                            // replaced.
                            if (rs == null || rs.Count == 0)
                                return;
                            teacher.RemoveCommand("TeachHim", false);
                            teacher.AddCommand("TeachHim", target.ID, eids[rs[0]]);
                        }, 1, 1, null, null, null, null, "选择要传授的秘籍");
                        return true;
                    }
                case g_emIndividualCommandType.MoveNpc:
                    {
                        // Only a walkable grid is accepted, and the command goes to the owner as a
                        // Thing.
                        if (!map.CheckGridWalkAble(key))
                            return false;
                        m_cOwner.AddCommand("MoveNpc", key);
                        return true;
                    }
                case g_emIndividualCommandType.Bury:
                    {
                        BuildingThing building = GetBuilding(key, "Bury");
                        // The Bury building must have a free lock count above zero.
                        if (building == null || building.Lock.FreeCount <= 0)
                            return false;
                        m_cOwner.AddCommand("BuryMe", building);
                        return true;
                    }
                case g_emIndividualCommandType.RobBodyLow:
                case g_emIndividualCommandType.RobBodyHigh:
                    {
                        Npc target = GetNpc(key, npc);
                        // The target must be another Npc that is neither dead nor a corpse. The
                        // command named in m_sCMD replaces any earlier command of the same name.
                        if (target == null || target.IsDeath || target.IsCorpse)
                            return false;
                        npc.RemoveCommand(m_sCMD, false);
                        npc.AddCommand(m_sCMD, target.ID);
                        return true;
                    }
            }
            // Types with no case here, including _MAGICBEGIN, are handled as magic commands.
            return ApplyMagic(npc, key);
        }

        //神通：按命令的参数需要，目标为地点（及其上的建筑）、角色或任意物体
        bool ApplyMagic(Npc npc, int key)
        {
            // Needs a command name and an Npc owner; otherwise the click fails and the mode stays
            // open.
            if (string.IsNullOrEmpty(m_sCMD) || npc == null)
                return false;
            CommandTypeDef def = CommandMgr.Instance.GetDef(m_sCMD);
            Command cmd = null;
            // CommandAbsorbLing with Param 0 or 6 targets a reachable location, together with any
            // building on it. Other Param values and other command classes target a Thing instead.
            if (def.Class == "CommandAbsorbLing" && (def.Param == 0 || def.Param == 6))
            {
                if (map.CheckPath(npc, key, g_emPathEndMode.OnPos) <= 0)
                    return false;
                BuildingThing building = GetBuilding(key);
                if (def.Param == 6)
                {
                    Npc caster = npc;
                    string magic = m_sMagic;
                    string cmdname = m_sCMD;
                    // Param 6 first asks for a number of years, passing the remaining lifespan, at
                    // least 1, as the last argument. The chosen value is floored and raised to at
                    // least 1, so 3.7 gives 3 and 0.4 gives 1. Fields are copied to locals because
                    // the callback runs later, and true is returned before the answer arrives.
                    Wnd_Message.ShowSlider("闭关年数", 2, (v) =>
                    {
                        int age = Mathf.Max(1, (int)v);
                        caster.RemoveCommand(cmdname, false);
                        Command c = caster.AddCommand(cmdname, key, building, age);
                        if (c != null)
                            c.WorkParam3 = magic;
                    }, true, (v) => string.Format("{0}年", Mathf.Max(1, (int)v)), Mathf.Max(1f, npc.MaxAge - npc.Age));
                    return true;
                }
                // The earlier command of the same name is removed so that the new one replaces it
                // rather than stacking.
                npc.RemoveCommand(m_sCMD, false);
                cmd = npc.AddCommand(m_sCMD, key, building);
            }
            else
            {
                // Other CommandAbsorbLing params accept the first Npc, item, plant or building
                // found. Other classes need an Npc, and the caster can be picked because no except
                // is given.
                Thing target = def.Class == "CommandAbsorbLing" ? GetAnyThing(key, null) : GetNpc(key);
                if (target == null)
                    return false;
                npc.RemoveCommand(m_sCMD, false);
                cmd = npc.AddCommand(m_sCMD, target);
            }
            if (cmd == null)
                return false;
            // The magic name goes to WorkParam3 in both non-slider paths; it is null when the
            // entry array had no fifth element.
            cmd.WorkParam3 = m_sMagic;
            return true;
        }
    }
}
