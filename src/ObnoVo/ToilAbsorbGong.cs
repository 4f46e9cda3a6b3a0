/*
 * Runs one cast of a magic by the acting npc on a target Npc, with the magic's MagicDef looked up
 * by the name in the command's WorkParam3 and its behaviour chosen by Job.CMD.def.Param.
 * OnEnterToil checks and pays the costs, sets flags on both npcs and links the command to the
 * target as WantSee. OnStepToil runs per frame and applies the effect, either continuously scaled
 * by dt or once unit.keeptime reaches magic.Param1, and sets ispractice to finish. OnLeaveToil
 * removes the flags, the WantSee link and the Param 5 property bonus, then records mood, school
 * data and achievement counts. Only targetid and param are saved, so OnAfterLoad rebuilds target
 * and magic after a load.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Modifier;

namespace ObnoVo
{
    /// <summary>
    /// With OptIn, only the two [JsonProperty] fields are written; target and magic are runtime
    /// references rebuilt in OnAfterLoad.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilAbsorbGong : ToilBase
    {
        /// <summary>
        /// ID of the target, kept so the reference can be found again after loading; a value of 0
        /// or less skips that lookup.
        /// </summary>
        [JsonProperty]
        int targetid;
        //对目标的修改记录
        [JsonProperty]
        float param;
        /// <summary>
        /// Leaves target and targetid unset, so a toil built this way only gets a target from
        /// OnAfterLoad's lookup.
        /// </summary>
        public ToilAbsorbGong()
        {
        }
        /// <summary>
        /// Stores both the live reference and its ID; t is dereferenced for its ID, so it must not
        /// be null.
        /// </summary>
        public ToilAbsorbGong(Npc t)
        {
            target = t;
            targetid = t.ID;
        }
        /// <summary>
        /// Restores the state that is not serialized: target by ID through ThingMgr, cast with as
        /// so a thing that is not an Npc yields null, and magic again from WorkParam3.
        /// </summary>
        protected override void OnAfterLoad(SaveLoad.SL_Toil data)
        {
            if (targetid > 0)
            {
                target = ThingMgr.Instance.FindThingByID(targetid) as Npc;
            }
            magic = PracticeMgr.Instance.GetMagicDef((string)Job.CMD.WorkParam3);
            if (target != null)
            {
                // Relinks the command to the target as in OnEnterToil, since OnLeaveToil clears
                // this link; skipped when no target was found.
                target.WantSee = Job.CMD as CommandCanSeeBase;
                target.WantSee.Caster = npc;
            }
        }
        /// <summary>
        /// Live target reference, not saved; OnLeaveToil and the loaded path check it for null.
        /// </summary>
        Npc target;
        //施法动作
        public override string ToilAnimation
        {
            // The magic's own animation wins; otherwise "dazuo" is used when there is no target
            // and "chuangong1" when there is one.
            get
            {
                if (magic != null && !string.IsNullOrEmpty(magic.Ani))
                {
                    return magic.Ani;
                }
                if (target == null)
                {
                    return "dazuo";
                }
                return "chuangong1";
            }
        }
        /// <summary>
        /// Not saved; set in OnEnterToil and again in OnAfterLoad, and read by every Param branch
        /// in OnStepToil.
        /// </summary>
        MagicDef magic;
        /// <summary>
        /// Setup runs in this order: resolve magic, apply the Param 5 bonus, set flags, check
        /// costs, pay costs, then link the target.
        /// </summary>
        protected override void OnEnterToil(KStateQUnit unit)
        {
            GException.G_Assert(Job.CMD.WorkParam3 != null);
            magic = PracticeMgr.Instance.GetMagicDef((string)Job.CMD.WorkParam3);
            GException.G_Assert(magic != null);
            // Param 5 bonus: with MaxLing 4000, lv = min(100, 20) = 20 and param = 0.5 + 0.05 * 20
            // = 1.5; lv caps at 100 once MaxLing reaches 20000, giving at most 5.5.
            if (Job.CMD.def.Param == 5)
            {
                float lv = Mathf.Min(100, npc.MaxLing * 0.005f);
                param = 0.5f + 0.05f * lv;
                // target is dereferenced here and below without a null check, so entering the toil
                // requires a target.
                target.PropertyMgr.ModifierProperty(
                    "MagicDamageRecoveryPowerAddV",
                    param,
                    0,
                    0,
                    0
                );
            }
            // These flags are set before the cost check, so they are present even when the cast
            // aborts; OnLeaveToil removes them, LostEye with the same count of 2.
            target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            // Any one shortfall aborts: not enough ling, too little remaining lifespan (MaxAge
            // 120, Age 100 leaves 20, so CostAge 30 fails), or a practice stage value below
            // CostGong.
            if (
                npc.LingV < magic.CostLing
                || npc.MaxAge - npc.Age < magic.CostAge
                || npc.PropertyMgr.Practice.StageValue < magic.CostGong
            )
            {
                // m_bDid false makes OnLeaveToil skip AddMagicMood for this aborted cast.
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Costs are taken only after all three checks pass, so an aborted cast costs nothing;
            // the penalty and the school score changes are applied at the same point.
            npc.AddLing(-magic.CostLing);
            npc.PropertyMgr.AddMaxAge((-magic.CostAge));
            npc.PropertyMgr.Practice.AddPractice((-magic.CostGong));
            npc.PropertyMgr.Practice.AddPenalty(magic.Penalty);
            SchoolMgr.Instance.BaseScore += magic.ScoreBase;
            SchoolMgr.Instance.BadScore += magic.ScoreBad;
            SchoolMgr.Instance.GoodScore += magic.ScoreGood;
            npc.view.Face2Pos(target.ViewPos, false);
            // Links the command to the target with the caster set; OnLeaveToil clears both fields.
            target.WantSee = Job.CMD as CommandCanSeeBase;
            target.WantSee.Caster = npc;
            // FLAG_MAGICING is only added when casting on someone else, and OnLeaveToil removes it
            // under the same test so the add and remove stay paired.
            if (target != npc)
            {
                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING);
            }
            if (magic != null && !string.IsNullOrEmpty(magic.Ani))
            {
                npc.PlayAnimation(magic.Ani, true);//一些特殊动作
            }
        }
        /// <summary>
        /// Multiplier on practice and tree exp gains from the caster's room. It relies on the
        /// fengshui ranks ordering so that Bad and worse compare &gt;= Bad: Bad gives 1.10, VeryBad
        /// 1.20, Worst 1.50, while no room or a better room gives 1.0. A gain of 10 in a Worst room
        /// becomes 15.
        /// </summary>
        private float GetAddP()
        {
            float ret = 1.0f;
            if (npc.AtRoom != null && npc.AtRoom.FengShui >= g_emFengshuiRank.Bad)
            {//不好的话，增加修为来水
                g_emFengshuiRank fr = npc.AtRoom.FengShui;
                if (fr == g_emFengshuiRank.Bad)
                {
                    ret = 1.10f;
                }
                if (fr == g_emFengshuiRank.VeryBad)
                {
                    ret = 1.20f;
                }
                if (fr == g_emFengshuiRank.Worst)
                {
                    ret = 1.50f;
                }
            }
            return ret;
        }
        /// <summary>
        /// Called each frame. Setting ispractice ends the toil with m_bDid true; branches that
        /// never set it either keep running or end when the target becomes dead.
        /// </summary>
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            float lv;
            bool ispractice = false;
            bool isdid = false;
            // A missing or invalid target always ends the cast. A dead target also ends it, except
            // for Params 23, 24 and 25, which must still act when the target is dead.
            if (
                target == null
                || !target.IsValid
                || (Job.CMD.def.Param != 23 && Job.CMD.def.Param != 24 && Job.CMD.def.Param != 25 && target.IsDeath)
            )
            {
                ispractice = true;
            }
            else
            {
                switch (Job.CMD.def.Param)
                {
                    // Continuous drain: each second the target loses 1 max age and the caster
                    // gains practice scaled by the caster's stage value and the target's Physique.
                    // Same race uses Param2/Param4, otherwise Param3/Param5. Stage value 3,
                    // Physique 5, Param2 0.1, dt 0.02 gives 0.03, times GetAddP. Param1 is the
                    // penalty added per second.
                    case 1:
                        {
                            float add = GetAddP();
                            target.FightBody.SetLastHit(npc);
                            target.PropertyMgr.AddMaxAge(-1.0f * dt);
                            float level = 0.0f;
                            float force = 0.0f;
                            if (
                                npc.Race == target.Race
                            )
                            {
                                level = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Physique * magic.Param2 * dt;
                                force = npc.PropertyMgr.Physique * magic.Param4 * dt;
                            }
                            else
                            {
                                level = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Physique * magic.Param3 * dt;
                                force = npc.PropertyMgr.Physique * magic.Param5 * dt;
                            }
                            npc.PropertyMgr.Practice.AddPractice(level * add);
                            npc.PropertyMgr.Practice.AddTreeExp(force * add, false);
                            npc.PropertyMgr.Practice.AddPenalty(magic.Param1 * dt);
                            break;
                        }
                    // Same drain as Param 1 but based on Charisma, with no race split: Param2
                    // scales practice and Param3 scales tree exp.
                    case 2:
                        {
                            target.FightBody.SetLastHit(npc);
                            target.PropertyMgr.AddMaxAge(-1.0f * dt);
                            float add = GetAddP();
                            float level = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Charisma * magic.Param2 * dt;
                            float force = npc.PropertyMgr.Charisma * magic.Param3 * dt;
                            npc.PropertyMgr.Practice.AddPractice(level * add);
                            npc.PropertyMgr.Practice.AddTreeExp(force * add, false);
                            npc.PropertyMgr.Practice.AddPenalty(magic.Param1 * dt);
                            break;
                        }
                    // Single shot after Param1 seconds, with progress shown as keeptime / Param1.
                    // It does not set ispractice; once the kill leaves the target dead, the next
                    // step ends the cast through the death check above.
                    case 3:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float add = GetAddP();
                            target.FightBody.SetLastHit(npc);
                            float level = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Intelligence * magic.Param2;
                            npc.PropertyMgr.Practice.AddPractice(level * add);
                            float force = npc.PropertyMgr.Intelligence * magic.Param3;
                            npc.PropertyMgr.Practice.AddTreeExp(force * add, false);
                            target.PropertyMgr.BodyData.Kill(
                                $"{npc.GetName()}的{magic.DisplayName}",
                                false
                            );


                        }
                        break;
                    // Repeating pulse timed by param rather than keeptime: every Param1 seconds
                    // the target gets the modifier, the caster gets the mood and param resets to
                    // 0. It keeps going until a pulse finds the target dead or not in Normal
                    // health; that break only leaves the switch.
                    case 4:
                        target.FightBody.SetLastHit(npc);
                        param += (dt);
                        SetProgress(param / magic.Param1);
                        if (param >= magic.Param1)
                        {
                            if (target.IsDeath || target.HealthState != g_emNpcHealthState.Normal)
                            {
                                ispractice = true;
                                break;
                            }
                            target.AddModifier("Gong_DevilBlood_LianHun");
                            npc.AddMood("DevilBlood_Satisfy");
                            param = 0;
                        }
                        break;
                    // Continuous channel: lv is the same value computed in OnEnterToil. With lv 20
                    // and dt 0.1 the caster pays 2 ling and gains 0.1 practice. It ends when ling
                    // drops to 5 or below, or when the target no longer has FLAG_MAGICDAMAGE.
                    case 5:
                        if (npc.LingV <= 5 || !target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE))
                        {
                            ispractice = true;
                        }
                        else
                        {
                            lv = Mathf.Min(100, npc.MaxLing * 0.005f);
                            npc.PropertyMgr.Practice.AddPractice(lv * dt * 0.05f);
                            npc.AddLing(-lv * dt);
                        }
                        break;
                    // Params 6–9 share one timer and each raises one base property of the target.
                    // The boost is floor(max(roll - current, 0) * 0.7): a roll of 8 against
                    // Physique 3 gives floor(3.5) = 3, and a target already at or above the roll
                    // gets 0. The caster then gains 5% of its stage value.
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (Job.CMD.def.Param == 6)
                            {
                                int add = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Physique, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Physique, add);
                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Physique);
                            }
                            else if (Job.CMD.def.Param == 7)
                            {
                                int add = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Intelligence, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Intelligence, add);
                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Intelligence);
                            }
                            else if (Job.CMD.def.Param == 8)
                            {
                                int add = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Charisma, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Charisma, add);
                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Charisma);
                            }
                            else if (Job.CMD.def.Param == 9)
                            {
                                int add = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Perception, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Perception, add);
                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Perception);
                                // Only the Perception branch fires this event, tagged
                                // "VisionRadius".
                                EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, target, "VisionRadius");
                            }
                            float exp = npc.PropertyMgr.Practice.CurStage.Value * 0.05f;
                            npc.PropertyMgr.Practice.AddPractice(exp);
                            ispractice = true;
                        }
                        break;
                    // Toggle: if the target already has FLAG_AbsorbGong_5 the modifier is removed;
                    // otherwise it is added and stamped with the caster's ID and a description
                    // that appends the caster's name.
                    case 10:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_5))
                            {
                                target.RemoveModifier("Sys_AbsorbGong_5");
                            }
                            else
                            {
                                Modifier_AbsorbGong_5 modifier = target.AddModifier("Sys_AbsorbGong_5") as Modifier_AbsorbGong_5;
                                if (modifier != null)
                                {
                                    modifier.npcid = npc.ID;
                                    modifier.Desc = $"{modifier.GetDesc()}\n来自：{npc.GetName()}";
                                }
                            }
                            ispractice = true;
                        }
                        break;
                    // Same toggle as Param 10, using FLAG_AbsorbGong_6 and the Sys_AbsorbGong_6
                    // modifier.
                    case 11:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_6))
                            {
                                target.RemoveModifier("Sys_AbsorbGong_6");
                            }
                            else
                            {

                                Modifier_AbsorbGong_6 modifier = target.AddModifier("Sys_AbsorbGong_6") as Modifier_AbsorbGong_6;
                                if (modifier != null)
                                {
                                    modifier.npcid = npc.ID;
                                    modifier.Desc = $"{modifier.GetDesc()}\n来自：{npc.GetName()}";
                                }
                            }
                            ispractice = true;
                        }
                        break;
                    // Cuts up to v random parts, 60% body and otherwise head, and stops early on
                    // death; n counts only cuts actually made. Gains use the sum of Physique,
                    // Intelligence and Charisma as read after the cuts, so stage value 3, Param2
                    // 0.1, sum 12 and n 2 give 7.2 practice. If n is 0 nothing is gained.
                    case 12:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float add = GetAddP();
                            target.FightBody.SetLastHit(npc);
                            int v = World.RandomRange(1, 6);
                            int n = 0;
                            for (int i = 0; i < v; i++)
                            {
                                NpcBodyData.NpcBodyPart randp = target.PropertyMgr.BodyData.RandomPart(
                                    World.RandomRate(0.6f) ? g_emBodyPartKind.Body : g_emBodyPartKind.Head
                                );
                                if (randp != null && !target.IsDeath)
                                {
                                    target.PropertyMgr.BodyData.CutPart(randp, true);
                                    n++;
                                    if (target.IsDeath)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (target.IsDeath)
                            {
                                // Replaces the death cause so it names the caster and the magic.
                                target.DieCause = $"{npc.GetName()}对其施展的{magic.DisplayName}";
                            }
                            float level = npc.PropertyMgr.Practice.CurStage.Value * magic.Param2 *
                                (target.PropertyMgr.Physique + target.PropertyMgr.Intelligence + target.PropertyMgr.Charisma) * n;
                            npc.PropertyMgr.Practice.AddPractice(level * add);
                            float force = magic.Param3 *
                                (target.PropertyMgr.Physique + target.PropertyMgr.Intelligence + target.PropertyMgr.Charisma) * n;
                            npc.PropertyMgr.Practice.AddTreeExp(force * add, false);
                            ispractice = true;
                        }
                        break;
                    // Params 13–15 are single effects after Param1 seconds: a mood, a modifier
                    // plus ling, or clearing timed moods.
                    case 13:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.AddMood("Magic1");
                            ispractice = true;
                        }
                        break;
                    case 14:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.AddModifier("Gong_LifeBurning");
                            // Refills 60% of the target's MaxLing, e.g. 600 for MaxLing 1000.
                            target.AddLing(target.MaxLing * 0.6f);
                            ispractice = true;
                        }
                        break;
                    case 15:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.PropertyMgr.MoodData.RemoveTimeMood();
                            ispractice = true;
                        }
                        break;
                    // Drops one item at the caster's own Key; Param 16 drops a ling stone and
                    // Param 17 a ling crystal.
                    case 16:
                    case 17:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (Job.CMD.def.Param == 16)
                            {
                                npc.map.DropItems("Item_LingStone", null, 1, npc.Key, true, true, 0f, -1f, true);
                            }
                            else
                            {
                                npc.map.DropItems("Item_LingCrystal", null, 1, npc.Key, true, true, 0f, -1f, true);
                            }
                            ispractice = true;
                        }
                        break;
                    // GetRandomWillHappen gives the event ID in [0] and its time, on the TolSecond
                    // clock, in [1]; the message shows the time remaining through Second2String.
                    // Param 18, 19 and the null case all report through TriggerEvent with the same
                    // ID 10013.
                    case 18:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float[] eventid = GameEventMgr.Instance.GetRandomWillHappen();
                            if (eventid == null)
                            {
                                GameEventMgr.Instance.TriggerEvent(10013, npc, $"似乎什么都不会发生");
                            }
                            else
                            {
                                GameEventMgr.EventData single = GameEventMgr.Instance.GetEventData((int)eventid[0]);
                                GameEventMgr.Instance.TriggerEvent(10013,
                                    npc,
                                    $"{Second2String(eventid[1] - World.Instance.TolSecond)}可能会出现 {single.Name}");

                            }
                            ispractice = true;
                        }
                        break;
                    // Picks a random place and its forecast. None and Free give a "nothing
                    // special" message; otherwise the place name is shown only if that place is
                    // unlocked, followed by ExploreKind2Desc's text.
                    case 19:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            string id = PlacesMgr.Instance.RandomPlace(1);
                            g_emExploreKind forecast = PlacesMgr.Instance.RandomPlaceForecast(id);
                            if (forecast == g_emExploreKind.None || forecast == g_emExploreKind.Free)
                            {
                                GameEventMgr.Instance.TriggerEvent(10013, npc, $"似乎没有什么特殊的事情发生");
                            }
                            else
                            {
                                PlaceDef place = PlacesMgr.Instance.GetPlaceDef(id);
                                PlacesMgr.PlaceData data = PlacesMgr.Instance.GetPlaceData(id);
                                GameEventMgr.Instance.TriggerEvent(10013,
                                    npc,
                                    $"门派近期派人前往{(data.UnLock ? place.DisplayName : "某地")}可能{ExploreKind2Desc(forecast)}");

                            }
                            ispractice = true;
                        }
                        break;
                    // sParam1 lists weather names separated by commas, and one is picked at
                    // random. string.Split never returns null or an empty array, so this test
                    // always passes once the split succeeds.
                    case 20:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            string[] si = magic.sParam1.Split(',');
                            if (si != null && si.Length > 0)
                            {
                                World.Instance.map.World.Weather.BeginWeather(si[World.RandomRange(0, si.Length)]);
                            }
                            ispractice = true;
                        }
                        break;
                    // Revives only the top of each removed subtree: parts whose parent was also
                    // removed are skipped, as are meridian parts. Collecting into a separate list
                    // means RevivePart is never called while RemovedParts is being enumerated.
                    case 22:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            List<NpcBodyData.NpcBodyPart> removed = target.PropertyMgr.BodyData.RemovedParts;
                            List<NpcBodyData.NpcBodyPart> parts = new List<NpcBodyData.NpcBodyPart>();
                            foreach(NpcBodyData.NpcBodyPart p in removed)
                            {
                                if ((p.Parent != null && removed.Contains(p.Parent)) || p.def.Kind == g_emBodyPartKind.Meridian)
                                    continue;
                                parts.Add(p);
                            }
                            foreach (NpcBodyData.NpcBodyPart p in parts)
                            {
                                target.PropertyMgr.BodyData.RevivePart(p);
                            }
                            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, target);
                            ispractice = true;
                        }
                        break;
                    // Marks the target, triggers the story selection bound to the target's ID, and
                    // only then kills it. A dead target reaches this branch because Param 23 is
                    // exempt from the death check.
                    case 23:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (
                            unit.keeptime >= magic.Param1
                            && target != null
                        )
                        {
                            target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_SeachSoul);
                            if (target.FightBody != null)
                            {
                                target.FightBody.SetLastHit(npc);
                            }
                            MapStoryMgr.Instance.TriggerStorySelection("Story_SoulSeach", npc, "_InMap", new SecretData()
                            {
                                Bind = target.ID,//绑定id
                            }); ;
                            target.PropertyMgr.BodyData.Kill(
                                $"{npc.GetName()}的{magic.DisplayName}",
                                false
                            );
                            ispractice = true;
                        }
                        break;
                    // The caster's NpcBindPuppet flag value is used as the ID of its current
                    // puppet, and that npc is killed before a new one is made. The target is
                    // converted, given a 20-second JobIdle, and both sides store each other's ID
                    // in their flags.
                    case 24:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (
                            unit.keeptime >= magic.Param1
                            && target != null)
                        {
                            int binded = npc.CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
                            if (binded>0)                            {
                                Npc oldpuppet = ThingMgr.Instance.FindThingByID(binded) as Npc;
                                if (oldpuppet != null)
                                {
                                    oldpuppet.PropertyMgr.BodyData.Kill("被替换");
                                }
                            }
                            EffectPool.Instance.GetEffect(49,target.Pos, 5f);
                            target.Change2Puppet();
                            if (target != null)
                            {
                                target.JobEngine.BeginJobImmediately(
                                    JobMgr.Instance.CreateJob(
                                        "JobIdle",
                                        null,
                                        (float)20,
                                        "Bodybuilding",
                                        $"激活中"
                                    )
                                );
                                npc.SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, target.ID);
                                target.SetSpecialFlag(g_emNpcSpecailFlag.PuppetBindNpc, npc.ID);
                                target.Author = npc.GetName();
                            }
                            ispractice = true;
                        }
                        break;
                    // Drops the soul crystal before the kill so the drop comes from the target
                    // while it is still alive.
                    case 25:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (
                            unit.keeptime >= magic.Param1
                            && target != null
                        )
                        {
                            target.DropSoulCrystal();
                            target.PropertyMgr.BodyData.Kill(
                                $"{npc.GetName()}的{magic.DisplayName}",
                                false
                            );
                            ispractice = true;
                        }
                        break;
                    // Any Param with no branch here, 21 included, hits this assert.
                    default:
                        GException.G_Assert(false);
                        break;
                }

            }
            // Ends the toil and marks it done so OnLeaveToil can apply AddMagicMood.
            if (ispractice || (isdid && npc.PropertyMgr.Practice.TouchNeck))
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }
        /// <summary>
        /// Maps a place forecast kind to the short phrase used in the Param 19 message; kinds not
        /// listed fall to the default phrase.
        /// </summary>
        public string ExploreKind2Desc(g_emExploreKind kind)
        {
            switch (kind)
            {
                case g_emExploreKind.Join:
                    return "遇到有缘人";
                case g_emExploreKind.Story:
                case g_emExploreKind.Story_Cold:
                    return "有所奇遇";
                case g_emExploreKind.GoodFight:
                case g_emExploreKind.BadFight:
                    return "与人发生争斗";
                case g_emExploreKind.Visit:
                    return "与当地门派有所交流";
                case g_emExploreKind.Find:
                case g_emExploreKind.Find_Cold:
                    return "有所收获";
                case g_emExploreKind.Treasure:
                case g_emExploreKind.HighFind:
                case g_emExploreKind.HighFind_Cold:
                    return "大有收获";
                case g_emExploreKind.Secret:
                case g_emExploreKind.Secret_Cold:
                    return "探听到重要消息";
                default:
                    return "小有收获";
            }
        }
        /// <summary>
        /// Formats a span of game seconds, using 600 per day and 25 per hour. With DaySecond 300: s
        /// 200 fits in today and gives hour (300+200)/25 = 20; s 400 gives 400/25 = 16 hours later;
        /// s 1400 gives day 2 with rs 200 and rt 20. An hour over 24 wraps with % 24, and N0 rounds
        /// the hour.
        /// </summary>
        public string Second2String(float s)
        {
            string str = string.Empty;
            if(s <= (600 - World.Instance.DaySecond))
            {
                str = $"今天的{(World.Instance.DaySecond + s)/25.0f:N0}点";
            }else if (s < 600)
            {
                str = $"{s / 25.0f:N0}个小时后";
            }
            else
            {
                int day = (int)(s / 600.0f);
                float rs = s - day * 600.0f;
                float rt = (World.Instance.DaySecond + rs) / 25.0f;
                if (rt > 24)
                {
                    rt = rt % 24;
                }
                str = $"{day}天后的{rt:N0}点";
            }
            return str;
        }

        /// <summary>
        /// Undoes OnEnterToil in matching pairs. The Param 5 bonus is subtracted using the saved
        /// param, which still holds the same value after a load because it is serialized.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (Job.CMD.def.Param == 5 && target != null)
            {
                target.PropertyMgr.ModifierProperty(
                    "MagicDamageRecoveryPowerAddV", 
                    -param, 
                    0, 
                    0, 
                    0
                );
            }
            if(target != null)
            {
                target.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED);
                if (target != npc)
                {
                    target.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING);
                }
                // Clears Caster before dropping the reference so the command no longer points to
                // the caster.
                if (target.WantSee != null)
                {
                    target.WantSee.Caster = null;
                    target.WantSee = null;
                }
            }            
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);
            // The magic mood is applied only for a completed cast on a target that can act. m_bDid
            // is reset to true just after, so this check sees the value from this run only.
            if (m_bDid && target != null && target.CanDoAction)
            {
                PracticeMgr.Instance.AddMagicMood(magic, target, npc);
            }
            // Counted on each leave, whether or not the cast completed.
            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Magic, 1);
            m_bDid = true;
            // Only these five Params feed achievement counters, one count per leave each.
            if(Job.CMD.def.Param == 23)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.SeachSoul_Count,1);
            }else if(Job.CMD.def.Param == 4)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RefiningSoul_Count, 1);
            }
            else if (Job.CMD.def.Param == 3)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Ghost_Count, 1);
            }
            else if (Job.CMD.def.Param == 11)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Parasitic_Count, 1);
            }
            else if (Job.CMD.def.Param == 12)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Sacrifice_Count, 1);
            }
            // Achievement checks and usage tracking apply only to player-owned casters that are
            // not visitors, and need magic to be resolved.
            if(magic != null && npc.IsPlayerThing && !npc.IsVistor)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.UseMagic,
                    0, magic.Name);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Magic,
                    magic.Name);
            }
        }
        /// <summary>
        /// Reads magic.DisplayName without a null check, so magic must be set when this runs.
        /// </summary>
        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory(
                "CastMagic",
                npc,
                null,
                magic.DisplayName
            );
        }
        /// <summary>
        /// Constant key, shared by every Param variant of this toil.
        /// </summary>
        public override string GetToilKey()
        {
            return $"absorbgong";
        }
        /// <summary>
        /// Uses the magic's description once it is resolved; otherwise it falls back to the generic
        /// casting text.
        /// </summary>
        public override string GetDesc()
        {
            if(magic != null)
            return magic.Desc;
            return "施法";
        }
    }
}
