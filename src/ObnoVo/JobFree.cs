/*
 * Drives an NPC's free time: wandering, idling, hot-point visits and the occasional "Bury" visit.
 * Puppets and zombies use a separate path that wanders briefly or returns to a PuppetPlace
 * building. Other NPCs may walk to a chosen grid, subject to room and building checks, and then
 * idle or do the KongMing idle. OnEnterJob sets flags and speed caps that OnLeaveJob removes
 * again. Every finished toil raises the Fun need by an amount that shrinks with accumulated "Free"
 * tiredness. About every 5 world seconds, the job yields to any job with a lower BehavioursSort.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFree : JobBase
    {
        public JobFree()
        {
        }

        /// <summary>
        /// When true, the worker wanders farther, runs with FLAG_RUNAWAY, and skips the room,
        /// building, hot-point and KongMing logic.
        /// </summary>
        [JsonProperty]
        protected bool runaway;
        /// <summary>
        /// Grid of the hot point chosen last. It keeps adding Fun during idle toils for as long as
        /// that grid is still a hot point.
        /// </summary>
        [JsonProperty]
        protected int hotp;
        [JsonProperty]
        protected bool idle;
        /// <summary>
        /// Grid of the current puppet or zombie wander. A value above 0 also causes the 0.5 speed
        /// cap and its later removal.
        /// </summary>
        [JsonProperty]
        protected int puppetwalk;
        /// <summary>
        /// World time of the last job search. It is not serialized, so after a load the first check
        /// runs again once TolSecond reaches 5.
        /// </summary>
        private float newjobT = 0;

        protected override void OnInit(params object[] objs)
        {
            runaway = false;
            newjobT = 0;
            puppetwalk = 0;
            if (objs.Length > 0)
            {
                // objs[0] must be a boxed bool when present.
                runaway = (bool)objs[0];
            }
        }

        protected override void OnPreStart(Npc npc)
        {
        }

        private void AddBaiFeng()
        {
            Npc tnpc = null;
            // Searches Bury buildings within 9999. The filter rejects half of the candidates at
            // random. It accepts a building only when its first NPC's highest relation level to
            // the worker is exactly Normal, and it remembers that NPC in tnpc.
            var b = Worker.map.Things.FindBuilding(Worker, 9999, "Bury", 0, false, false, 0, 9999, bd =>
            {
                if(World.RandomRate(0.5f))
                {
                    return false;
                }
                var list = bd.NpcsInBuilding();
                if(list.Count > 0)
                {
                    var npc = list[0];
                    string np;
                    var rla = npc.PropertyMgr.RelationData.GetMaxRelationLevel(Worker, out np);
                    if(rla == g_emRelationLevel.Enemy || rla != g_emRelationLevel.Normal)
                    {
                        return false;
                    }
                    tnpc = npc;
                    return true;
                }
                return false;
            });
            if(b != null)
            {
                // Queues the visit command on the building. P1 holds the buried NPC's ID and
                // BindNpc holds the worker.
                var cmd = b.AddSimpleActionCommand(20, null, "祭拜", "Bury", 1200);
                cmd.P1 = ExParam.Create(tnpc.ID);
                cmd.BindNpc = Worker.ID;
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            idle = false;
            Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE);
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Quiet);
            // Body puppets and zombies get CarryKind 5 while free. OnLeaveJob resets this to 0
            // only for body puppets.
            if (Worker.BodyPuppet || Worker.IsZombie)
            {
                Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 5);
            }
            if (Worker.IsPuppet == false && Worker.IsZombie == false)
            {
                if (this.runaway == false)
                {
                    // Calm free time caps MoveSpeed at 2. There is a 0.1% chance per entry to
                    // queue a Bury visit.
                    Worker.PropertyMgr.SetPropertyOverwrite("MoveSpeed", Mathf.Min(Worker.GetSpeed(), 2));
                    if (World.RandomRate(0.001f))
                    {
                        AddBaiFeng();
                    }
                }
                else
                {
                    Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY);

                }
            }
            // A stored puppet walk caps MoveSpeed at 0.5 for the slow wander.
            if (puppetwalk > 0)
            {
                Worker.PropertyMgr.SetPropertyOverwrite("MoveSpeed", Mathf.Min(Worker.GetSpeed(),0.5f));
            }
            Worker.ClearHand();
        }


        protected override bool OnCheckFaildCondition()
        {
            // Once every 5 world seconds, the job searches for another job and fails, ending free
            // time, if that job has a lower BehavioursSort.
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                var tjob = Worker.JobEngine.TryFindJob();
                if (tjob != null && tjob.BehavioursSort < this.BehavioursSort)
                {
                    return false;
                }
            }
            if (Worker.CanDoAction == false)
            {
                return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var result = new List<ToilBase>();
            // Puppets and zombies never use the regular wander logic below.
            if (Worker.IsPuppet || Worker.IsZombie)
            {
                BuildingThing b = null;
                if (Worker.IsPuppet)
                {
                    b = (Worker.map.Things.GetThingAtGrid(Worker.Key, g_emThingType.Building) as BuildingThing);
                    // A puppet that is not standing on a PuppetPlace building wanders 0 to 3 grids
                    // away, but only if it is a body puppet and a 50% roll passes.
                    if (b == null || b.TagData.CheckTag("PuppetPlace") <= 0)
                    {
                        if (Worker.BodyPuppet && World.RandomRate(0.5f))
                        {
                            puppetwalk = Worker.map.Terrain.RandomTerrain(Worker.Key, null, true, 0, 3);
                        }
                        else puppetwalk = 0;
                    }
                    else puppetwalk = 0;
                }
                else
                {
                    // Zombies always try a wander of up to 5 grids.
                    puppetwalk = Worker.map.Terrain.RandomTerrain(Worker.Key, null, true, 0, 5);
                }

                if (puppetwalk > 0)
                {
                    result.Add(ToilGoto.GotoGrid(puppetwalk, g_emPathEndMode.OnPos, "游荡"));
                    result.Add(new ToilIdle(5f, false, null, null, false, 0f));
                    return result;
                }

                if (Worker.IsZombie)
                {
                    result.Add(new ToilIdle(5f, false, "嗷~", null, false, 0f));
                    return result;
                }

                if (Worker.IsPuppet)
                {
                    // A puppet outside a PuppetPlace looks for one within 20, locks a work space,
                    // walks to it and jumps in.
                    if(Worker.InBuilding == null || Worker.InBuilding.TagData.CheckTag("PuppetPlace") <= 0)
                    {
                        b = Worker.map.Things.FindBuilding(Worker, 20, "PuppetPlace", 0, true, true, 0, 9999, null, null, true);
                        if (b != null)
                        {
                            int ws = b.CheckWorkSpace(false);
                            result.Add(new ToilLockWorkSpace(b, ws, false));
                            result.Add(ToilGoto.GotoThing(b, g_emPathEndMode.Touch, ws, false));
                            result.Add(new ToilJump2Building(b, ws, false));
                        }
                    }
                    
                }
                // The final jump with a null building leaves any building after the 5s idle.
                result.Add(new ToilIdle(5f, false, null, null, false, 0f));
                result.Add(new ToilJump2Building(null, 0, true));
                return result;
            }
            // The worker moves when running away, on a 40% roll, or when it shares its grid with
            // another NPC, so crowded grids spread out.
            if (runaway || World.RandomRate(0.4f) || Worker.map.Things.GetNpcByKey(Worker.Key).Count > 1)
            {
                int grid = 0;
                bool onpos = false;
                if (!runaway && Worker.IsPlayerThing)
                {
                    // Player NPCs go to a reachable random hot point half the time and stand on it
                    // (onpos), remembering it in hotp. If the hot point is missing or unreachable,
                    // a random grid from the activity scope is used instead.
                    if (World.RandomRate(0.5f))
                    {
                        grid = Worker.map.GetRandomHotPoint();
                        if (grid <= 0 || Worker.map.CheckPath(Worker, grid, g_emPathEndMode.AroundTouchOnly, false, true) <= 0)
                        {
                            var scope = Worker.map.GetActivityScope();
                            grid = scope[World.RandomRange(0, scope.Count)];
                        }
                        else
                        {
                            onpos = true;
                            hotp = grid;
                        }

                    }
                    else
                    {
                        var scope = Worker.map.GetActivityScope();
                        grid = scope[World.RandomRange(0, scope.Count)];
                    }
                }
                else
                {
                    int orgKey = Worker.Key;
                    // Non-player Berserkers wander around their birth grid instead of their
                    // current position.
                    if (Worker.Race.RaceType == g_emNpcRaceType.Berserker && !Worker.IsPlayerThing)
                    {
                        orgKey = Worker.BornGrid;
                    }
                    if (Worker.IsPlayerThing && World.RandomRate(0.6f))
                    {
                        var scope = Worker.map.GetActivityScope();
                        grid = scope[World.RandomRange(0, scope.Count)];
                    }
                    else
                    {
                        // Runaways pick a grid 3 to 10 away. Others pick one 0 to 3 away.
                        grid = Worker.map.Terrain.RandomTerrain(orgKey, null, true, runaway ? 3 : 0, runaway ? 10 : 3);
                    }
                    // Outside runaway, grids inside a Room are rejected here (grid 0 means stay
                    // put).
                    if(!runaway && AreaMgr.Instance.CheckArea(grid, "Room") != null)
                    {
                        grid = 0;
                    }
                }

                if(!runaway)
                {
                    var buildInGrid = Worker.map.Things.GetThingAtGrid(grid, g_emThingType.Building);
                    if(buildInGrid != null)
                    {
                        grid = 0;
                    }else
                    {
                        // A grid in a Room that has owners is rejected unless the worker is one of
                        // them.
                        var area = AreaMgr.Instance.CheckArea(grid, "Room") as AreaRoom;
                        if(area != null && area.m_lisOwner != null && area.m_lisOwner.Count > 0)
                        {
                            if(!area.m_lisOwner.Contains(Worker))
                            {
                                grid = 0;
                            }
                        }
                    }
                }
                if (!Worker.CheckKeyStayOK(grid))
                {
                    grid = 0;
                }

                if (grid != 0)
                {
                    // Pathing uses the OnPos end mode only for a hot point. The move is
                    // fog-limited for player NPCs that are not running away.
                    if (Worker.map.CheckPath(Worker, grid, onpos ? g_emPathEndMode.OnPos : g_emPathEndMode.Immediately, false,
                        Worker.IsPlayerThing && !runaway) != 0)
                    {
                        result.Add(ToilGoto.GotoGrid(grid, onpos ? g_emPathEndMode.OnPos : g_emPathEndMode.Immediately).SetMoveLock(true).SetFogFind(Worker.IsPlayerThing && !runaway));
                        //点亮孔明灯
                        if (!runaway && !CheckKongMing(grid,result))
                        {
                            result.Add(GetFreeIdle());
                        }
                        
                    }
                    else
                    {
                        if (!CheckKongMing(Worker.Key, result))
                        {
                            result.Add(GetFreeIdle());
                        }
                    }
                }
                else
                {
                    if (!CheckKongMing(Worker.Key, result))
                    {
                        result.Add(GetFreeIdle());
                    }
                }
            }
            else
            {
                if (!CheckKongMing(Worker.Key, result))
                {
                    result.Add(GetFreeIdle());
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the "Kongming" idle and returns true only for a non-runaway player NPC of the
        /// Wisdom race. The world's KongMing flag must be set, light must be 40 or less, the grid
        /// must not be in a Room, and the weather must be None. Otherwise it returns false and the
        /// caller adds an ordinary idle.
        /// </summary>
        private bool CheckKongMing(int key,List<ToilBase> toils)
        {
            if (runaway || Worker.IsPlayerThing == false || Worker.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return false;
            }
            if(Worker.world.KongMing && Worker.world.Weather.GetLight() <= 40 && AreaMgr.Instance.CheckArea(key,"Room") == null && Worker.world.Weather.CurWeather == g_emWeatherKind.None)
            {
                toils.Add(new ToilIdle(10f, false, "放灯", "gain", true, 0f).SetFlag("Kongming"));
                return true;
            }
            return false;
        }

        private ToilBase GetFreeIdle()
        {
            // Wisdom-race NPCs idle 2 to 5s with a mood-based animation. Other races use the plain
            // "Idle" animation when FreeLength is 0 or less or on a 70% roll.
            if (Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                return new ToilIdle(World.RandomRange(2f, 5f), false, null, FreeAni(), false, 0f).SetFlag("Idle");
            }
            else if (Worker.Race.FreeLength <= 0 || World.RandomRate(0.7f))
            {
                return new ToilIdle(World.RandomRange(2f, 5f), false, null, "Idle", false, 0f).SetFlag("Idle");
            }
            else
            {
                // Otherwise the idle runs for FreeLength to FreeLength + 2 seconds with the "Free"
                // animation. For example, a FreeLength of 3 gives 3 to 5s.
                return new ToilIdle(World.RandomRange(Worker.Race.FreeLength, (Worker.Race.FreeLength + 2f)), false, null, "Free", false, Worker.Race.FreeLength).SetFlag("Idle");
            }
        }

        private static string[] Freeanis = new string[] { "fadai2", "ksYH", "ksLRDL", "", "", "", "", ""};
        private string FreeAni()
        {
            float temp = Worker.map.GetTemperature(Worker.Key);
            float sneeze = Worker.GetProperty("ComfyTMin");
            // Each check wins on a 50% roll, in order: cold below ComfyTMin, Rest need level 3 or
            // more, and Fun need level 2 or more. If none wins, an entry of Freeanis is chosen at
            // random.
            if(temp < sneeze && World.RandomRate(0.5f))
            {
                return "Sneeze";
            }
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Rest) >= 3 && World.RandomRate(0.5f))
            {
                return "ksPLSZ";
            }
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Fun) >= 2 && World.RandomRate(0.5f))
            {
                return "fadai3";
            }

            return Freeanis[World.RandomRange(0, Freeanis.Length)];
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Each finished toil adds 0.012 "Free" tiredness, and then Fun rises by 2 × (1 −
            // tiredness). A tiredness of 0.25 gives 1.5.
            Worker.Fun.AddTired("Free", 0.012f);
            float mul = Worker.Fun.GetTired("Free");
            Worker.Needs.AddNeedValue(g_emNeedType.Fun, 1f * (1f - mul) * 2f);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Worker.BodyPuppet)
            {
                Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
            }
            Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE);
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
            // This mirrors OnEnterJob: non-puppets lose the speed cap or the runaway flag, and
            // puppets lose the cap only if they were walking.
            if (Worker.IsPuppet == false)
            {
                if (this.runaway == false)
                {
                   Worker.PropertyMgr.RemovePropertyOverwrite("MoveSpeed");
                }
                else
                {
                    Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY);
                }
            }else
            {
                if(puppetwalk > 0)
                {
                    Worker.PropertyMgr.RemovePropertyOverwrite("MoveSpeed");
                }

            }
            // Always leaves any building the worker jumped into while free.
            Worker.JumpOutFromBuilding(false);
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            // idle becomes true at the first "Idle" toil and is only reset in OnEnterJob, so the
            // hot-point Fun gain lasts for the rest of the job.
            if(toil.Flag == "Idle")
            {
                idle = true;
            }
            if(toil.Flag == "Kongming")
            {
                // Spawns the "kongming" object one unit above the worker when that idle begins.
                ResourceLoader.Inst.NewGameObject("kongming", Worker.Pos + Vector3.up, Quaternion.identity, string.Empty);
            }
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            if (idle == false) return;
            if(runaway) return;
            if(hotp <= 0) return;
            if (Worker.map.IsHotPoint(hotp))
            {
                // Adds 1 Fun per second while the remembered hot point is still a hot point.
                Worker.Needs.AddNeedValue(g_emNeedType.Fun, 1 * dt);
            }
        }
    }
}
