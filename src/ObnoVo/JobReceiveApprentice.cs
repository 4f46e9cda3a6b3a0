/*
 * Three jobs that act on another NPC named by a command, and one crafting job.
 * JobReceiveApprentice has the target perform an apprenticing action, either at an Apprentice
 * building within range or by facing the worker. The worker then idles at length, and on
 * completion the master–apprentice bond is made on both sides. JobRefiningFabao carries a locked
 * item into a building, refines it and then steps out. JobRobBody ends with RobBody, which moves
 * the worker into the target's body and kills the old one. JobTeachHim teaches the target an
 * esoterica if its tree experience is high enough.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
namespace ObnoVo
{

    [JsonObject(MemberSerialization.OptIn)]
    public class JobReceiveApprentice : JobBase
    {
        [JsonProperty] public int TargetID;
        public JobReceiveApprentice() : base() { }

        protected override void OnInit(params object[] objs)
        {
            // Reads CMD during init, so the command must already be set and be a
            // CommandReceiveApprentice.
            TargetID = (CMD as CommandReceiveApprentice).NpcID;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            var target = ThingMgr.Instance.FindThingByID(TargetID) as Npc;
            List<ToilBase> toilBases = new List<ToilBase>();

            // Only Apprentice buildings within 50 are considered. If there is none, the ceremony
            // takes place wherever the target stands.
            BuildingThing b = Worker.map.Things.FindBuilding(Worker, 50, "Apprentice", 0, true, false);

            if (b != null)
            {
                int workIndex = b.CheckWorkSpace();

                toilBases.Add(new ToilLockWorkSpace(b, workIndex));
                toilBases.Add(ToilGoto.GotoThing(b, g_emPathEndMode.Touch, workIndex, false));
                toilBases.Add(new ToilJump2Building(b, workIndex, false));
                // The target and worker IDs are passed to ToilFaceIdle for a 10-second ketou
                // action flagged Apprentice.
                toilBases.Add(new ToilFaceIdle(TargetID, Worker.ID, 10, "拜师", false, "ketou", "Apprentice"));
                toilBases.Add(new ToilIdle(1, false, "拜祖师", "ketou", false));
            }
            else
            {
                toilBases.Add(new ToilFaceIdle(TargetID, Worker.ID, 10, "拜师", false, "ketou", "Apprentice"));
                // Without a building, the worker walks up to the target after the face-idle toil
                // has been queued.
                toilBases.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch).SetMinDis());
            }



            // The 9999-second idle keeps the worker busy until something else ends the job.
            toilBases.Add(new ToilIdle(9999, false, "收徒", "xiaqi2", false));


            return toilBases;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                // A master with 8 or more apprentices finishes the command without forming a bond.
                // For example, with exactly 8 listed, no link is made.
                if(Worker.PropertyMgr.Practice.ApprenticeList != null && Worker.PropertyMgr.Practice.ApprenticeList.Count >= 8)
                {
                    CMD.FinishCommand();
                    return;
                }
                var target = ThingMgr.Instance.FindThingByID(TargetID) as Npc;
                (target as Npc).PropertyMgr.Practice.Apprentice(Worker);
                Worker.PropertyMgr.Practice.ReceiveApprentice(target as Npc);

                CMD.FinishCommand();

                GameWatch.Instance.Achievement.UnLockAchievement(2011);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JobRefiningFabao : JobBase
    {
        public JobRefiningFabao() : base() { }


        protected override void OnInit(params object[] objs)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases the command's locks on the item so that the ToilLockThing steps below can
            // acquire it.
            ItemThing thing = ThingMgr.Instance.FindThingByID((CMD as CommandRefiningFabao).ItemId) as ItemThing;
            if (thing != null)
            {
                thing.Lock.UnLockAllByOwner(CMD);
            }
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            // WorkParam holds the building's thing ID, cast to int.
            var b = ThingMgr.Instance.FindThingByID((int)CMD.WorkParam) as BuildingThing;
            int workIndex = b.CheckWorkSpace();

            var thing = ThingMgr.Instance.FindThingByID((CMD as CommandRefiningFabao).ItemId) as ItemThing;
            // Order matters. The item and the workspace are both locked before walking, the item
            // is locked again and picked up, and then the worker carries it into the building. The
            // final ToilJump2Building with true takes the worker out after refining.
            return new System.Collections.Generic.List<ToilBase>
            {
               new ToilLockThing(thing, 1),
               new ToilLockWorkSpace(b, workIndex),
               ToilGoto.GotoGrid(thing.Key, g_emPathEndMode.Touch),
               new ToilLockThing(thing,1,true), new ToilPickUp(thing,1),
               ToilGoto.GotoThing(b, g_emPathEndMode.Touch, workIndex, false),
               new ToilJump2Building(b, workIndex, false),
               new ToilRefining(),
               new ToilJump2Building(null, 0, true)
            };
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if(CMD != null)
            {

                CMD.FinishCommand();
            }
            // Anything still carried when the job stops is dropped on the worker's current cell.
            ItemThing thing = Worker.PutDownItem();
            if (thing != null)
            {
                Worker.map.DropItem(thing, Worker.Key);
            }

            // Covers a job that stopped while the worker was still inside the building.
            Worker.JumpOutFromBuilding();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JobRobBody : JobBase
    {
        public JobRobBody() : base() { }


        protected override void OnInit(params object[] objs)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            CommandRobBody cmd = CMD as CommandRobBody;
            var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
            // The worker goes to the target, the target is held in a 9999-second facing toil, and
            // the five-second Begin idle is the step whose completion sets Did.
            return new System.Collections.Generic.List<ToilBase>
            {
                ToilGoto.GotoThing(target, g_emPathEndMode.TouchOnly).SetMinDis(),
                new ToilFaceIdle(target.ID, Worker.ID, 9999, "被夺舍", true,"dazuo"),
                new ToilIdle(5, false, "夺舍", "chuangong1", false).SetFlag("Begin"),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                CommandRobBody cmd = CMD as CommandRobBody;
                var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
                // The level passed to RobBody comes from the command definition's Param.
                RobBody(Worker, target, CMD.def.Param);
                    
            }
            // The command is finished whether or not the job completed.
            CMD.FinishCommand();
        }

        /// <summary>
        /// Performs the body transfer. Messages are moved from the worker to the target, BeRobBody
        /// runs with the worker, and only after that is the worker's own body killed. It also adds
        /// 300 to the school's BadScore, adds a penalty of 10 to the target's practice, and
        /// refreshes the school's count and master.
        /// </summary>
        public static void RobBody(Npc Worker, Npc target, int level)
        {
            MsgMgr.Instance.ChangeMsgOwner(Worker, target);

            if(target.Race.RaceType == g_emNpcRaceType.Animal)
            {
                GameWatch.Instance.Achievement.UnLockAchievement(2022);
            }

            target.BeRobBody(Worker, level);

            Worker.PropertyMgr.BodyData.Kill("被夺舍", false);

            SchoolMgr.Instance.BadScore += 300;
            target.PropertyMgr.Practice.AddPenalty(10);
            SchoolMgr.Instance.UpdateCount();
            SchoolMgr.Instance.UpdateMaster();

            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RobBody_Count, 1);
        }

        protected override void OnToilBegin(ToilBase toil)
        {

        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JobTeachHim : JobBase
    {
        public JobTeachHim() : base() { }

        protected override void OnInit(params object[] objs)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            CommandTeachHim cmd = CMD as CommandTeachHim;
            var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
            // The target enters a 9999-second facing toil before the worker walks over. The
            // 20-second teach idle then decides completion.
            return new System.Collections.Generic.List<ToilBase>
            {
                new ToilFaceIdle(target.ID, Worker.ID, 9999, "接受传授", false,"dazuo"),
                ToilGoto.GotoThing(target, g_emPathEndMode.Touch).SetMinDis(),
                new ToilIdle(20, false, "传授", "chuangong1", false).SetFlag("teach"),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                CommandTeachHim cmd = CMD as CommandTeachHim;
                var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;

               
                EsotericaData easyED = EsotericaMgr.Instance.GetSysEsoterica(cmd.EId);
                // The target needs at least half of the full tree-experience need for the
                // esoterica's difficulty. For example, a need of 1000 becomes 500, and a TreeExp
                // of 600 passes.
                var need = target.PropertyMgr.Practice.GetTreeExpNeed(easyED.Difficulty) * 0.5f;
                if (need <= target.PropertyMgr.Practice.TreeExp)
                {
                    // LearnEsotericaEx is called with factor 0.5 and true. When the check fails,
                    // nothing is learned, but the achievement and the command finish still happen.
                    target.PropertyMgr.Practice.LearnEsotericaEx(cmd.EId, 0.5f, true);
                }

                GameWatch.Instance.Achievement.UnLockAchievement(2012);
                CMD.FinishCommand();
            }
        }

        protected override void OnToilBegin(ToilBase toil)
        {

        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }
}
