/*
 * Reacts to game events about the player's NPCs. The constructor subscribes six handlers to
 * EventMgr and Destroy unsubscribes them. Placing an NPC fires first-meet events in both
 * directions with every other active player NPC it has no relation data with, and the first-meet
 * handler seeds relations and favour. Death, kick and defection each walk the other living player
 * NPCs, map their strongest relation with the subject to a mood key, and add that mood with a
 * relation-prefixed name. On day change, non-disciples lose ZhuJi practice unless a special flag
 * takes that day's loss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class NpcEvent
    {
        /// <summary>
        /// Looked up once in the constructor; Destroy removes the handlers from this same manager.
        /// </summary>
        private EventMgr eventMgr;
        /// <summary>
        /// Handlers are live as soon as the object exists, and each registration here is paired
        /// with a RemoveEvent in Destroy. Without Destroy the manager keeps these delegates and the
        /// handlers keep running.
        /// </summary>
        public NpcEvent()
        {
            eventMgr = MainManager.GetManager<EventMgr>();
            eventMgr.RegisterEvent(g_emEvent.NpcPutDown, OnNpcPutDown);
            eventMgr.RegisterEvent(g_emEvent.FristMeet, OnNpcFristMeet);
            eventMgr.RegisterEvent(g_emEvent.NpcDeath, OnNpcDeath);
            eventMgr.RegisterEvent(g_emEvent.NpcBeKick, OnNpcBeKick);
            eventMgr.RegisterEvent(g_emEvent.NpcDefection, OnNpcDefection);
            eventMgr.RegisterEvent(g_emEvent.DayChange, OnDayChange);
        }

        /// <summary>
        /// Must use the same event and handler pairs as the constructor. Method-group delegates
        /// built from the same method on this instance compare equal, which is what lets removal
        /// match the registered ones.
        /// </summary>
        public void Destroy()
        {
            eventMgr.RemoveEvent(g_emEvent.NpcPutDown, OnNpcPutDown);
            eventMgr.RemoveEvent(g_emEvent.FristMeet, OnNpcFristMeet);
            eventMgr.RemoveEvent(g_emEvent.NpcDeath, OnNpcDeath);
            eventMgr.RemoveEvent(g_emEvent.NpcBeKick, OnNpcBeKick);
            eventMgr.RemoveEvent(g_emEvent.NpcDefection, OnNpcDefection);
            eventMgr.RemoveEvent(g_emEvent.DayChange, OnDayChange);
        }

        /// <summary>
        /// Dead, invalid and disciple-rank NPCs are skipped. Without FLAG_BASEPRACTICE an NPC loses
        /// 1000 ZhuJi. With the flag the loss is skipped and SubSpecialFlag is called with 1
        /// instead, so the flag stands in for that day's drain.
        /// </summary>
        private void OnDayChange(Thing t, params object[] objs)
        {
            var activenpcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            foreach (var npc in activenpcs)
            {
                if (npc.IsDeath || !npc.IsValid || npc.Rank == g_emNpcRank.Disciple)
                    continue;

                if (!npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_BASEPRACTICE))
                    npc.PropertyMgr.Practice.AddZhuJi(-1000.0f);
                else
                    npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_BASEPRACTICE, 1);
            }
        }

        /// <summary>
        /// Only player things are handled. t is cast with as and used without a null check, so this
        /// event must be fired with an Npc.
        /// </summary>
        private void OnNpcDeath(Thing t, params object[] objs)
        {
            if (!t.IsPlayerThing)
                return;

            var npc = t as Npc;

            // Set only when the dead NPC is of the Wisdom race and is neither a puppet nor a
            // zombie.
            if (npc.Race.RaceType == g_emNpcRaceType.Wisdom && !npc.IsPuppet && !npc.IsZombie)
                npc.world.KongMing = true;

            // LastHit holds the ID of the last attacker, and a value of 0 or less is treated as no
            // attacker. A visitor killed by a player thing adds 150 to the school's BadScore.
            if (npc.IsVistor && npc.FightBody.LastHit > 0)
            {
                Npc killer = ThingMgr.Instance.FindThingByID(npc.FightBody.LastHit) as Npc;
                if (killer != null && killer.IsPlayerThing)
                    SchoolMgr.Instance.BadScore += 150.0f;
            }

            // When the last hitter is a player NPC that is not a puppet or zombie, AddTreeExp is
            // called on the dead NPC's Practice. The amount comes from TREEEXP_KILL indexed by the
            // dead NPC's GongStateLevel cast to int, so that table needs an entry for every level.
            if (npc.FightBody.LastHit > 0)
            {
                Npc killer = ThingMgr.Instance.FindThingByID(npc.FightBody.LastHit) as Npc;
                if (killer != null && killer.IsPlayerThing && !killer.IsPuppet && !killer.IsZombie)
                {
                    npc.PropertyMgr.Practice.AddTreeExp(GameDefine.TREEEXP_KILL[(int)npc.PropertyMgr.Practice.GongStateLevel]);
                }
            }

            // Visitors are not mourned. For anyone else, each other living, valid player NPC gets
            // a mood chosen by its strongest relation to the dead NPC.
            if (npc.Rank != g_emNpcRank.Visator)
            {
                var npcs = t.map.Things.GetPlayerActiveNpcs();
                foreach (var p in npcs)
                {
                    if (p.IsDeath || !p.IsValid || p == npc)
                        continue;

                    string rname = string.Empty;
                    string strKey = string.Empty;
                    // bclrself marks relations close enough that the mourner turns on the killer.
                    // It stays true for family, fancy, lover, friend and Practice1, and is cleared
                    // for Practice2, Enemy and every other level.
                    bool bclrself = true;

                    // Returns the highest relation level p has toward npc, and through rname the
                    // name of that relation; an empty rname means no named relation applies.
                    g_emRelationLevel level = p.PropertyMgr.RelationData.GetMaxRelationLevel(npc, out rname);

                    switch (level)
                    {
                        case g_emRelationLevel.Family1:
                        case g_emRelationLevel.Family2:
                            {
                                strKey = "Death6";
                                break;
                            }
                        case g_emRelationLevel.Fancy:
                        case g_emRelationLevel.Lover:
                            {
                                strKey = "Death4";
                                break;
                            }
                        case g_emRelationLevel.Friend:
                            {
                                strKey = "Death3";
                                break;
                            }
                        case g_emRelationLevel.Practice1:
                            {
                                strKey = "Death8";
                                break;
                            }
                        case g_emRelationLevel.Practice2:
                            {
                                bclrself = false;
                                strKey = "Death2";
                                break;
                            }
                        case g_emRelationLevel.Enemy:
                            {
                                bclrself = false;
                                strKey = "Death7";
                                break;
                            }
                        default:
                            {
                                bclrself = false;
                                strKey = "Death1";
                                break;
                            }
                    }

                    // With a named relation, the string given to the mood is GetRelationName(p,
                    // npc) joined directly to the NPC's name with no separator; otherwise the bare
                    // name is used.
                    string npcname = npc.GetName();
                    if (!string.IsNullOrEmpty(rname))
                    {
                        var relationdef = NpcMgr.Instance.GetRelationDef(rname);
                        npcname = relationdef.GetRelationName(p, npc) + npcname;
                    }

                    p.AddMood(strKey, npcname);
                    // Close mourners record the killer as a PersonalEnemy relation and favour
                    // entry naming the victim. This happens only when the killer is found and
                    // belongs to the Wisdom race.
                    if (bclrself && npc.FightBody.LastHit > 0)
                    {
                        Npc killer = ThingMgr.Instance.FindThingByID(npc.FightBody.LastHit) as Npc;
                        if (killer != null && killer.Race.RaceType == g_emNpcRaceType.Wisdom)
                        {
                            p.PropertyMgr.RelationData.AddRelationShip(killer, "PersonalEnemy");
                            p.PropertyMgr.RelationData.AddFavour(killer, "PersonalEnemy", npcname);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same walk as the death handler without the killer step. Visitors are ignored,
        /// and each other living player NPC gets a Kick mood keyed by its strongest relation to the
        /// kicked NPC.
        /// </summary>
        private void OnNpcBeKick(Thing t, params object[] objs)
        {
            if (!t.IsPlayerThing)
                return;

            var npc = t as Npc;

            if (npc.Rank != g_emNpcRank.Visator)
            {
                var npcs = t.map.Things.GetPlayerActiveNpcs();
                foreach (var p in npcs)
                {
                    if (p.IsDeath || !p.IsValid || p == npc)
                        continue;

                    string rname = string.Empty;
                    string strKey = string.Empty;

                    g_emRelationLevel level = p.PropertyMgr.RelationData.GetMaxRelationLevel(npc, out rname);

                    // Unlike the death mapping, Practice1 and Practice2 each get their own key
                    // here, and every relation level produces a mood.
                    switch (level)
                    {
                        case g_emRelationLevel.Family1:
                        case g_emRelationLevel.Family2:
                            {
                                strKey = "Kick5";
                                break;
                            }
                        case g_emRelationLevel.Fancy:
                        case g_emRelationLevel.Lover:
                            {
                                strKey = "Kick4";
                                break;
                            }
                        case g_emRelationLevel.Friend:
                            {
                                strKey = "Kick3";
                                break;
                            }
                        case g_emRelationLevel.Practice1:
                            {
                                strKey = "Kick6";
                                break;
                            }
                        case g_emRelationLevel.Practice2:
                            {
                                strKey = "Kick2";
                                break;
                            }
                        case g_emRelationLevel.Enemy:
                            {
                                strKey = "Kick7";
                                break;
                            }
                        default:
                            {
                                strKey = "Kick1";
                                break;
                            }
                    }
                    
                    string npcname = npc.GetName();
                    if (!string.IsNullOrEmpty(rname))
                    {
                        var relationdef = NpcMgr.Instance.GetRelationDef(rname);
                        npcname = relationdef.GetRelationName(p, npc) + npcname;
                    }

                    p.AddMood(strKey, npcname);
                }
            }
        }
        
        /// <summary>
        /// Works like the kick handler, but close relations also raise the observer's
        /// dissatisfaction. Family, fancy and lover add 15, friend adds 10 and enemy adds nothing.
        /// Every other level, including both Practice levels, adds 1 and uses Defection1.
        /// </summary>
        private void OnNpcDefection(Thing t, params object[] objs)
        {
            if (!t.IsPlayerThing)
                return;

            var npc = t as Npc;

            if (npc.Rank != g_emNpcRank.Visator)
            {
                var npcs = t.map.Things.GetPlayerActiveNpcs();
                foreach (var p in npcs)
                {
                    if (p.IsDeath || !p.IsValid || p == npc)
                        continue;

                    string rname = string.Empty;
                    string strKey = string.Empty;

                    g_emRelationLevel level = p.PropertyMgr.RelationData.GetMaxRelationLevel(npc, out rname);

                    switch (level)
                    {
                        case g_emRelationLevel.Family1:
                        case g_emRelationLevel.Family2:
                            {
                                p.AddDissatisfaction(15);
                                strKey = "Defection2";
                                break;
                            }
                        case g_emRelationLevel.Fancy:
                        case g_emRelationLevel.Lover:
                            {
                                p.AddDissatisfaction(15);
                                strKey = "Defection4";
                                break;
                            }
                        case g_emRelationLevel.Friend:
                            {
                                p.AddDissatisfaction(10);
                                strKey = "Defection3";
                                break;
                            }
                        case g_emRelationLevel.Enemy:
                            {
                                strKey = "Defection5";
                                break;
                            }
                        default:
                            {
                                p.AddDissatisfaction(1);
                                strKey = "Defection1";
                                break;
                            }
                    }

                    string npcname = npc.GetName();
                    if (!string.IsNullOrEmpty(rname))
                    {
                        var relationdef = NpcMgr.Instance.GetRelationDef(rname);
                        npcname = relationdef.GetRelationName(p, npc) + npcname;
                    }

                    p.AddMood(strKey, npcname);
                }
            }
        }
        
        /// <summary>
        /// Only the placed NPC's relation data is checked. When it has no entry for o, FristMeet is
        /// fired twice, once from each side, because the first-meet handler adds favour only from t
        /// toward its argument. The global map modifier is applied once, after the loop.
        /// </summary>
        private void OnNpcPutDown(Thing t, params object[] objs)
        {
            if (!t.IsPlayerThing)
                return;
            //遍历地图上的所有npc，触发初见事件
            var npc = t as Npc;
            var npcs = t.map.Things.GetPlayerActiveNpcs();
            foreach (var o in npcs)
            {
                if (o == npc)
                    continue;

                if (npc.PropertyMgr.RelationData.GetRelationData(o) == null)
                {
                    eventMgr.EventTrigger(g_emEvent.FristMeet, npc, o);
                    eventMgr.EventTrigger(g_emEvent.FristMeet, o, npc);
                }
            }
            World.Instance.map.ApplyGlobleModifier(npc);
        }
        
        /// <summary>
        /// t is the NPC forming opinions and objs[0] is the NPC met. Relation records are
        /// initialised for both sides here before any favour is added.
        /// </summary>
        private void OnNpcFristMeet(Thing t, params object[] objs)
        {
            if (!t.IsPlayerThing)
                return;
            Npc o = objs[0] as Npc;
            Npc npc = t as Npc;
            if (npc == o)
                return;
            //加好感
            //互初自己的关系
            npc.PropertyMgr.RelationData.InitRelationData(o);
            o.PropertyMgr.RelationData.InitRelationData(npc);
            //检测类型为Trigger的
            foreach(var def in NpcMgr.Instance.m_mapFavourDefs)
            {
                // Each favour def of type Trigger runs its Lua script with the met NPC exposed as
                // "him". The result is unboxed straight to bool, so the script has to return a
                // boolean; true adds that favour toward o.
                NpcFavourDef favourdef = NpcMgr.Instance.GetFavourDef(def.Key);
                if (favourdef.Type != NpcFavourDef.emFacourType.Trigger)
                    continue;
                var luaparams = new Dictionary<string, object>();
                luaparams.Add("him", o.LuaHelper);
                bool enable = (bool)LuaMgr.Instance.NpcDoLuaWithResult(npc, favourdef.Trigger, luaparams);
                if (enable)
                    npc.PropertyMgr.RelationData.AddFavour(o, favourdef.Name);
            }
            // Each of npc's features lists opposed and close features. Any listed feature that o
            // also has adds a FeatureOpposition or FeatureClose favour, labelled with the matched
            // feature's display name.
            foreach(var fdef in npc.PropertyMgr.FeatureList)
            {
                if(fdef.Opposition != null)
                {
                    for (int i = 0; i < fdef.Opposition.Count; i++)
                    {
                        NpcFeatureDef def = NpcMgr.Instance.FeatureMgr.GetDef(fdef.Opposition[i]);
                        if (o.PropertyMgr.FeatureList.Contains(def))
                            npc.PropertyMgr.RelationData.AddFavour(o, "FeatureOpposition", def.DisplayName);
                    }
                }
                
                if(fdef.Close != null)
                {
                    for (int i = 0; i < fdef.Close.Count; i++)
                    {
                        NpcFeatureDef def = NpcMgr.Instance.FeatureMgr.GetDef(fdef.Close[i]);
                        if (o.PropertyMgr.FeatureList.Contains(def))
                            npc.PropertyMgr.RelationData.AddFavour(o, "FeatureClose", def.DisplayName);
                    }
                }
            }
            
            // Compares every non-null backstory pair by equality and adds a SameBackstory favour
            // once per matching pair, so duplicates in either list add it more than once.
            foreach(var bs in npc.PropertyMgr.BackStory)
            {
                if (bs == null)
                    continue;
                foreach(var bs2 in o.PropertyMgr.BackStory)
                {
                    if (bs2 == null)
                        continue;
                    if(bs == bs2)
                    {
                        npc.PropertyMgr.RelationData.AddFavour(o, "SameBackstory", bs.Name);
                    }
                }
            }
        }
    }
}
