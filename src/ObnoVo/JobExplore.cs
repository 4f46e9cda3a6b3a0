/*
 * Drives an exploring NPC forward step by step and decides when it should head back. Each
 * successful toil adds the next one in OnToilFinish: a planning idle or a random free-grid walk
 * while no target is set, a walk to the target in WorkParam0, or a short step toward the command
 * owner to a walkable, unvisited grid whose path is not too dark. OnStepJob eats or drinks from
 * the bag as needs rise, and sets needgohome when nothing suitable is left or rest is needed. A
 * toil flagged GoHome may finish the command; after that, reaching the life area ends the current
 * state. The JsonProperty fields let a loaded job resume, and food is restored by ID.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {

    //探索
    [JsonObject(MemberSerialization.OptIn)]
    public class JobExplore : JobBase
    {
        /// <summary>
        /// Becomes true only in OnToilBegin for a GoHome toil when needgohome is false; it then
        /// stops further steps, and entering the life area ends the state.
        /// </summary>
        [JsonProperty]
        private bool gohome = false;
        
        /// <summary>
        /// Grids already chosen as step targets; the scan skips them. Reset in OnInit and otherwise
        /// only added to.
        /// </summary>
        [JsonProperty]
        List<int> lisKey = new List<int>();

        /// <summary>
        /// Starting grid, set in OnPreStart and handed to a follow-up explore command as its
        /// WorkParam.
        /// </summary>
        [JsonProperty]
        private int beginkey;

        [JsonProperty]
        private int FristKey = -1;

        /// <summary>
        /// Countdown for eating a bag item; while it is above 0, OnStepJob only counts down.
        /// </summary>
        [JsonProperty]
        private float eat = 0;

        /// <summary>
        /// Set when food, water or rest needs cannot be met from the bag. Once set, every later
        /// successful toil appends a GoHome idle, and OnLeaveJob may keep the command open.
        /// </summary>
        [JsonProperty]
        private bool needgohome;

        /// <summary>
        /// Not a JsonProperty; OnGetSaveData stores its ID in nP1 and OnAfterLoad looks it up
        /// again.
        /// </summary>
        private ItemThing food;
        
        public JobExplore()
        {
        }


        protected override void OnInit(params object[] objs)
        {
            gohome = false;
            lisKey = new List<int>();
            beginkey = 0;
            FristKey = -1;
            eat = 0;
            needgohome = false;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
            if (food != null)
            {
                data.nP1 = food.ID;
            }
        }

        /// <summary>
        /// An explicit WorkParam overrides the worker's current grid as the start point.
        /// </summary>
        protected override void OnPreStart(Npc npc)
        {
            if (CMD.WorkParam != null)
            {
                beginkey = (int)CMD.WorkParam;
            }
            else
            {
                beginkey = npc.Key;
            }
        }
        public override string GetDesc()
        {
            if (food == null) return base.GetDesc();
            return string.Format("{0} 享用:{1}", base.GetDesc(), food.GetName());
        }

        /// <summary>
        /// Example: eat is set to 1 and dt is 0.4 each step, giving 0.6, then 0.2, then -0.2, so
        /// the item is eaten on the third step. The modifier is dropped, one unit is consumed and
        /// food is cleared.
        /// </summary>
        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            if (eat > 0)
            {
                eat -= dt;
                if (eat <= 0)
                {
                    Worker.PropertyMgr.RemoveModifier("SysExploreEatModifier", false);
                    Worker.EatItem(food);
                    food.SubCount(1);
                    food = null;
                }
                // Returning here keeps needs from being checked again while an item is being
                // eaten.
                return;
            }
            // Only items with Food data and a positive EatDirectable count, and this holds for the
            // Water tag search too.
            Func<ItemThing, bool> chk = (t) => {
                return t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0;
            };
            // Needs are checked in the order food, water, rest, and level 2 or more triggers a
            // check; at most one need is handled per step.
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Food) >= 2)
            {
                food = Worker.Bag.FindItemByTag("Food", false, 0, 9999, chk);
                if (food != null)
                {
                    Worker.PropertyMgr.AddModifier("SysExploreEatModifier", 1, false);
                    eat = 1;
                }
                else needgohome = true;
            }
            else
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Water) >= 2)
            {
                food = Worker.Bag.FindItemByTag("Water", false, 0, 9999, chk);
                if (food != null) {
                    Worker.PropertyMgr.AddModifier("SysExploreEatModifier", 1, false);
                    eat = 1;
                }
                else needgohome = true;
            }
            else
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Rest) >= 2)
            {
                // Rest cannot be met on the road, so it only marks the worker to go home.
                needgohome = true;
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();

            // No target gives a planning idle flagged Finding; a nonzero target is walked to
            // directly with FogFind off; 0 gives a short unflagged idle, which sends OnToilFinish
            // into the stepping loop.
            if (CMD.WorkParam0 == null)
            {
                //第一个工作地点
                list.Add(new ToilIdle(0.5f, false, "规划行程").SetFlag("Finding"));
            }
            else
            {
                int sk = (int)CMD.WorkParam0;
                if (sk != 0)
                {
                    ToilGoto ggrid = ToilGoto.GotoGrid(sk, g_emPathEndMode.OnPos);
                    list.Add(ggrid);
                    ggrid.FogFind = false;
                }
                else
                {
                    list.Add(new ToilIdle(0.1f, false, null, "Run"));
                }
            }
            return list;
        }

        void OnOpenFog(object[] objs){
            //不是自己开迷雾取消
            if ((int)objs[1] != Worker.ID)
            {
                return;
            }
            // Each fog opening by the worker changes its Rest need by -0.1.
            Worker.Needs.AddNeedValue(g_emNeedType.Rest, -0.1f);
        }

        void OnNpcGridUpdate(Thing t, params object[] objs){
            // Acts only for this worker and only after gohome is set, like OnWorkerChangeKey.
            if (t != Worker || !gohome) return;

            if (t.IsInAreaLife)
            {
                if (gohome == true) {
                    state.CurState.IsFinished = true;

                }
            }
        }

        private void OnWorkerChangeKey(int k)
        {
            if (!gohome) return;
            if (Worker.IsInAreaLife)
            {
                // Once heading home, the state ends as soon as the worker's new grid is inside the
                // life area.
                state.CurState.IsFinished = true;
            }
        }

        protected override void OnAfterLoad(SL_Job data)
        {
            food = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
            // The key-change subscription is not saved, so a running job subscribes again after
            // loading.
            if (this.State == g_emJobToilState.Runing) Worker.EventOnChangeKey += OnWorkerChangeKey;
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.PropertyMgr.AddModifier("SysExploreModifier", 1f, false);
            // CarryKind is set to 4 while exploring and reset to 0 in OnLeaveJob.
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 4);
            Worker.EventOnChangeKey += OnWorkerChangeKey;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (CMD != null)
            {
                // Without a need to go home the command is always finished. Otherwise it is
                // finished only within sqrDistance 16 of the command's grid when that grid is not
                // dark; else it stays open.
                if (!needgohome)
                {
                    CMD.FinishCommand(false);
                }
                else
                {
                    if (GridMgr.Inst.sqrDistance(CMD.GridKey, Worker.Key) <= 16 && !Worker.map.IsInDark(CMD.GridKey))
                    {
                        CMD.FinishCommand(false);
                    }
                }
            }
            Worker.PropertyMgr.RemoveModifier("SysExploreModifier", false);
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
            Worker.PropertyMgr.RemoveModifier("SysExploreEatModifier", false);
            Worker.EventOnChangeKey -= OnWorkerChangeKey;
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            // Reached only from the isHome branches, where needgohome is false. The job then runs
            // without its command, so finishing it here does not end the job.
            if (toil.Flag == "GoHome" && !needgohome)
            {
                gohome = true;
                NeedCMD = false;
                CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Failed toils and Skip or GoHome toils add nothing, so the toil list runs out and the
            // job ends.
            if (state != g_emJobToilState.Succeeded)
            {
                return;
            }
            else if (toil.Flag == "Skip" || toil.Flag == "GoHome")
            {
                return;
            }

            // A pressing need overrides any other next step.
            if (needgohome)
            {
                ToilIdle id = new ToilIdle(0.5f, false, "休息");
                id.SetFlag("GoHome");
                AddToil(id);
                return;
            }

            if (toil.Flag == "Finding")
            {
                // With no target, planning repeats: half the time another idle, otherwise a walk
                // to a free grid near the worker, both flagged Finding.
                if (CMD.WorkParam0 == null)
                {
                    //没有指定地点，则随机规划下一个目标
                    if (World.RandomRate(0.5f))
                    {
                        AddToil(new ToilIdle(0.5f, false, "规划路线").SetFlag("Finding"));
                    }
                    else
                    {
                        AddToil(ToilGoto.GotoFreeGrid(Worker.Key, "规划路线").SetFlag("Finding"));
                    }
                }
                else if (CMD.WorkParam0 != null && (int)CMD.WorkParam0 > 0)
                {
                    //由玩家指定探索的目标点
                    ToilGoto ggrid = ToilGoto.GotoGrid((int)CMD.WorkParam0, g_emPathEndMode.OnPos);
                    AddToil(ggrid);
                    ggrid.FogFind = false;
                }
                else
                {
                    // A target of 0 or less gets a default ToilIdle with no flag; when it
                    // succeeds, the stepping loop below runs.
                    AddToil(new ToilIdle());
                }
                
                return;
            }
            
            //切换了探索的命令目标
            bool isHome = false;
            // The loop body always runs once and each path ends with break; the loop only gives
            // early exits.
            while (true)
            {
                if (gohome)
                {
                    break;
                }

                // Within sqrDistance 4 of the command owner counts as home.
                if (GridMgr.Inst.sqrDistance(Worker.Key, CMD.OwnerThing.Key) <= 4)
                {
                    isHome = true;
                    break;
                }

                // Example: with the owner straight east, p2 is (1,0,0) and checkpos lies 3.5 east
                // of the worker; grids within 3 of that key are scanned.
                Vector3 p2 = (Worker.world.Key2Position(CMD.OwnerThing.Key) - Worker.world.Key2Position(Worker.Key)).normalized;
                Vector3 checkpos = Worker.Pos + p2 * 3.5f;
                int checkkey = Worker.world.Position2GridKey(checkpos);
                int scanrang = 3;
                int realnext = 0;
                // Returning true goes on to the next grid, and false stops at the first acceptable
                // one.
                GridMgr.Inst.DoAroundKey(checkkey, scanrang, delegate (int i, int node) {
                    if (node == Worker.Key) return true; //自己
                    if (!Worker.map.CheckGridWalkAble(node)) return true; //没法走
                    if (lisKey.Contains(node)) return true; //最近的历史走过这里

                    List<int> path = Worker.map.PathFind(Worker.Key, node);
                    if (path == null) return true; //寻路不到
                    if (path.Count > 0 && path[0] == Worker.Key) return true; //已经走到这了

                    //计算黑暗长度
                    int hdis = 0;
                    int prev = Worker.Key;
                    // Adds the step distance for each path step that ends on a dark grid. For
                    // example, three dark steps of distance 4 give 12, over the limit of 10, so
                    // that grid is skipped.
                    foreach (int v in path)
                    {
                        if (Worker.map.IsInDark(v)) hdis += GridMgr.Inst.sqrDistance(prev, v);
                        prev = v;
                    }
                    if (hdis > 10) return true; //很黑别过去

                    realnext = node;
                    return false; //终止遍历
                });

                // No acceptable grid also counts as arriving home.
                if (realnext == 0)
                {
                    isHome = true;
                    break;
                }
                // The chosen grid is recorded before walking so that later scans will not pick it
                // again.
                lisKey.Add(realnext);
                ToilGoto giveway = ToilGoto.GotoGrid(realnext, g_emPathEndMode.OnPos, "探索");
                AddToil(giveway);
                giveway.FogFind = false;
                break;
            }
            if (isHome)
            {
                // The worker keeps exploring only if the next job it would take is another explore
                // job.
                JobBase newjb = Worker.JobEngine.TryFindJob();
                //没有别的事情可做
                if (null != newjb && newjb.jobdef == this.jobdef)
                {
                    //有充足食物+饮用水才探索
                    Func<ItemThing, bool> chk = (t) => {
                        return t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0;
                    };
                    int food = Worker.Bag.GetItemCountByTag("Food", 0, 9999, chk);
                    int drink = Worker.Bag.GetItemCountByTag("Water", 0, 9999, chk);
                    // At least one directly edible Food item and one Water item are needed; the
                    // new command then starts from this job's beginkey.
                    if (food >= 1 && drink >= 1)
                    {
                        newjb.CMD.WorkParam = this.beginkey;
                    }
                    else
                    {
                        ToilIdle id = new ToilIdle(0.5f, false, "休息");
                        id.SetFlag("GoHome");
                        AddToil(id);
                    }
                }
                else
                {
                    ToilIdle id = new ToilIdle(0.5f, false, "休息");
                    id.SetFlag("GoHome");
                    AddToil(id);
                }
                
            }
        }
    }
}
