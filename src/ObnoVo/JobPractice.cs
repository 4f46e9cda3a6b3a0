/*
 * Three cultivation jobs. JobPractice finds a practice building, or else a nearby random spot, and
 * ends with a ToilPractice. JobPracticeFeeling is a timed meditation with two modes. The non-god
 * mode marks the worker as waiting to be received and promotes it on leave. The god mode runs a
 * 120-second ceremony that is not interruptible and ends in BrokenNeck(false). JobPracticeSkill
 * practises a skill at a random nearby spot. JobPractice and JobPracticeSkill re-check at most
 * every five game seconds whether the engine offers a job with a lower BehavioursSort, and whether
 * the practice mode has moved away from the one they serve.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPractice : JobBase
    {
        [JsonProperty] bool isRest;
        /// <summary>
        /// Not serialized. After a load it starts at 0, so the first check runs at once.
        /// </summary>
        float newjobT;
        public JobPractice() : base() { }
        protected override void OnInit(params object[] objs)
        {

            isRest = false;
            newjobT = 0;
            if (objs.Length > 0)
            {
                isRest = (bool)objs[0];
            }
        }


        protected override bool OnCheckFaildCondition()
        {

            // Throttle. With newjobT 12, a check at TolSecond 15 is skipped and one at 17 runs and
            // stores 17.
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                var job = Worker.JobEngine.TryFindJob();
                // A found job with a lower BehavioursSort than this one makes the condition return
                // false.
                if (job != null && job.BehavioursSort < BehavioursSort)
                {
                    return false;
                }
            }

            //Q 行为状态检查数据一致性
            if (!isRest && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Practice && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None)
            {
                return false;
            }

            return true;

        }




        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilBases = new List<ToilBase>();
            bool goodPath = false;
            var b = Worker.MyPractice;
            // The worker's own practice building is kept only if CheckWorkSpace(true) is positive
            // and a walkable touch grid exists from the worker's key.
            if (!(b != null && b.CheckWorkSpace(true) > 0 && b.GetWalkAbleTouchGrid(Worker.Key) > 0))
            {
                b = null;
            }
            // Fallback order: the worker's own building, then one inside its room, then one
            // anywhere on the map.
            if (b == null && Worker.MyRoom != null)
            {
                b = Worker.MyRoom.FindBuilding(Worker, 9999, "Practice");
            }
            if (b == null)
            {
                b = Worker.map.Things.FindBuilding(Worker, 9999, "Practice", 0, true, true);
            }

            if (b != null)
            {
                goodPath = true;
                int workIndex = b.CheckWorkSpace();
                toilBases.Add(new ToilLockWorkSpace(b, workIndex));
                toilBases.Add(ToilGoto.GotoThing(b, g_emPathEndMode.Touch, workIndex, false).SetFogFind(true));
                toilBases.Add(new ToilJump2Building(b, workIndex, false));
            }

            if (!goodPath)
            {
                int key = 0;
                List<int> act = Worker.map.GetActivityScope();
                key = act[World.RandomRange(0, act.Count)];

                // The random point is used only if it lies within 20 cells (squared distance at
                // most 400) and a path exists. Otherwise the worker practises where it stands.
                if (GridMgr.Inst.sqrDistance(key, Worker.Key) <= 20 * 20 && Worker.map.CheckPath(Worker, key) != 0)
                {
                    toilBases.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos));
                }

            }


            toilBases.Add(new ToilPractice());

            return toilBases;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Called on every leave, whether or not the worker entered a building.
            Worker.JumpOutFromBuilding();
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
            base.OnEnterJob(unit);
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }


    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JobPracticeFeeling : JobBase
    {
        [JsonProperty] bool isgod;
        public JobPracticeFeeling() : base() { }


        protected override void OnInit(params object[] objs)
        {
            isgod = false;
            if (objs.Length > 0)
            {
                isgod = (bool)objs[0];
            }

            // The god mode cannot be interrupted; the ordinary mode can.
            CantInterruptJob = isgod;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            return new List<ToilBase>
            {
                new ToilIdle(isgod ? 120 : 20, false, "感悟天地","dazuo", false)
            };
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            if (!isgod)
            {
                // Each enter-side effect here is undone in OnLeaveJob, including the WaitReceive
                // count going back down by 1.
                Worker.SetSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
                Worker.map.AddHotFreePoint(Worker.Key);
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitReceive, 1);
            }
            else
            {
                Worker.AddSimpleActionCommand( 120, "ketou", "观礼");
            }

            base.OnEnterJob(unit);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (!isgod)
            {
                Worker.SubSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
                Worker.map.RemoveHotFreePoint(Worker.Key);
                // Leaving the ordinary mode always calls Up2Disciple(null), whether or not the
                // idle finished.
                Worker.PropertyMgr.Practice.Up2Disciple(null);
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitReceive, -1);
            }
            else
            {
                Worker.PropertyMgr.Practice.BrokenNeck(false);
            }

        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }


    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JobPracticeSkill : JobBase
    {
        /// <summary>
        /// Unlike in JobPractice, this timestamp is saved, so the five-second throttle carries
        /// across loads.
        /// </summary>
        [JsonProperty] float newjobT;
        [JsonProperty] public g_emPracticeBehaviourKind kind;
        public JobPracticeSkill() : base() { }


        protected override void OnInit(params object[] objs)
        {

            newjobT = 0;
            kind = g_emPracticeBehaviourKind.None;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
            // Records the practice mode that was active when the job began. OnCheckFaildCondition
            // compares later modes against it.
            kind = Worker.PropertyMgr.Practice.PracticeMode;
        }
        protected override bool OnCheckFaildCondition()
        {

            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                // A change of mode away from kind returns false. Two cases do not: a change to
                // None, and a change to Practice while TouchNeck is set.
                if (Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None && Worker.PropertyMgr.Practice.PracticeMode != kind)
                {
                    if (Worker.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Practice && Worker.PropertyMgr.Practice.TouchNeck)
                    { }
                    else
                        return false;
                }

                var job = Worker.JobEngine.TryFindJob();
                if (job != null && job.BehavioursSort < BehavioursSort)
                {
                    return false;
                }
            }


            return true;

        }

        protected override List<ToilBase> GetToilList()
        {

            List<ToilBase> toilBases = new List<ToilBase>();
            int key = 0;
            List<int> act = Worker.map.GetActivityScope();
            key = act[World.RandomRange(0, act.Count)];

            if (GridMgr.Inst.sqrDistance(key, Worker.Key) <= 20 * 20 && Worker.map.CheckPath(Worker, key) != 0)
            {
                toilBases.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos));
            }

            toilBases.Add(new ToilPracticeSkill(World.RandomRange(1, 4)));

            return toilBases;
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.view.CloseShield();
            Worker.JumpOutFromBuilding();
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }


    }
}
