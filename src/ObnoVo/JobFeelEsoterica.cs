/*
 * Lets an NPC study its equipped esoterica in idle time. The worker may first walk to a random
 * nearby spot. It then idles 8 to 12 minutes of game time while a step hook feeds esoterica
 * experience and lowers its practice need. The job ends at once without an esoterica, yields every
 * 5 seconds to other practice modes or higher-priority jobs, and finishes when the need is met or
 * the experience call reports completion.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFeelEsoterica:JobBase
    {
        [JsonProperty]
        private float newjobT;
        [JsonProperty]
        private bool doing;


        /// <summary>
        /// Reading animations picked instead of sitting when the worker can hold a book.
        /// </summary>
        string[] readbooks = new string[] { "Setbook", "Standbook" };

        public JobFeelEsoterica()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            newjobT = 0;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);

            // Marks the worker as doing skill behaviour; OnLeaveJob sets it back to None.
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Skill);
            if (Worker.Equip.GetEquip(g_emEquipType.Esoterica) == null)
            {
                // Without an esoterica equipped, a Skill practice mode is reset to None and the
                // job ends before any toil runs.
                if (Worker.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Skill)
                    Worker.PropertyMgr.Practice.ChangeMode(g_emPracticeBehaviourKind.None);
                FinishJob();
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            // Throttled to once per 5 seconds of world time. The job fails if practice mode has
            // left None and Skill, or if a job with a lower BehavioursSort is found.
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                //修练状态 或者 保持战斗状态
                if (Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Skill)
                {
                    return false;
                }
                JobBase job = Worker.JobEngine.TryFindJob();
                if (job != null && job.BehavioursSort < BehavioursSort)
                {
                    return false;
                }
            }
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();

            int standpos = 0;

            //换个地方休息
            List<int> scope = Worker.map.GetActivityScope();
            standpos = scope[World.RandomRange(0, scope.Count)];
            // The random spot is used only within squared distance 400 (20 cells) and with a
            // reachable path; otherwise the worker studies in place.
            if (GridMgr.Inst.sqrDistance(standpos, Worker.Key) <= 400 && Worker.map.CheckPath(Worker, standpos, g_emPathEndMode.OnPos, true, true) != 0)
            {
                lis.Add(ToilGoto.GotoGrid(standpos, g_emPathEndMode.OnPos));
            }

            string desc = "dazuo";
            // Reading needs fewer than 2 LostHand flags and Feeling above 0.3, and then wins on a
            // 50% roll.
            if(Worker.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) < 2 && Worker.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Feeling) > 0.3f && World.RandomRate(0.5f))
            {
                desc = readbooks[World.RandomRange(0, readbooks.Length)];
            }

            // Duration is 480 to 720 seconds (0.8 to 1.2 times 600).
            lis.Add(new ToilIdle(World.RandomRange(0.8f, 1.2f) * 600, false, "参悟", desc).SetFlag("Doing"));

            return lis;
        }
        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            if(!doing)
                return;


            // Stops once the practice need reaches level 3, which is checked before it is lowered
            // further this step.
            if(Worker.Needs.GetNeedLevel(g_emNeedType.Practice)>=3)
            {
                FinishJob();
                return;
            }
            Worker.Needs.AddNeedValue(g_emNeedType.Practice, -0.2f * dt);


            // Experience accrues at twice the step time; a true result ends the job.
            if (Worker.PropertyMgr.Practice.AddEsotericaExp(dt*2,Worker))
            {
                FinishJob();
                return;
            }
        }
        protected override void OnToilBegin(ToilBase toil) 
        {
            if (toil.Flag == "Doing")
                doing = true;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);

            // Takes the worker out of any building it is in when the job ends, however it ends.
            Worker.JumpOutFromBuilding(false);
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }
}
