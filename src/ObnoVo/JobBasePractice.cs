/*
 * Runs basic practice, either in a building tagged BasePractice or standing somewhere nearby. An
 * init argument picks free practice, which is serialized. Scheduled practice fails outside Sleep
 * and Practice time. Free practice gives way whenever a higher-priority job turns up. The toil
 * list seats the worker in a nearby building if one is found, or else may walk it to a random
 * spot, and always ends with ToilBasePractice.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobBasePractice : JobBase
    {
        [JsonProperty]
        private bool freepractice;
        /// <summary>
        /// World time of the last job search. It is not serialized, so after a load the first check
        /// runs as soon as five seconds of world time have passed since zero.
        /// </summary>
        private float newjobT;
        public JobBasePractice()
        {

        }
      
        protected override void OnInit(params object[] objs)
        {
            newjobT = 0;
            freepractice = false;
            if (objs.Length > 0)
            {
                freepractice = (bool)objs[0];
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            // Scheduled practice: the job holds only while the school's time planning is Sleep or
            // Practice.
            if(!freepractice)
            {
                g_emTimePlanning tp = SchoolMgr.Instance.GetTimePlanning();
                if (tp != g_emTimePlanning.Sleep&& tp!=g_emTimePlanning.Practice && !freepractice)
                {
                    return false;
                }
            }
            else
            {
                //另外的工作
                if (World.Instance.TolSecond - newjobT >= 5)
                {
                    newjobT = World.Instance.TolSecond;
                    JobBase job = Worker.JobEngine.TryFindJob();
                    if (job != null && job.BehavioursSort < BehavioursSort)
                    {
                        return false;
                    }
                }
            }


            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();

            bool f = false;
            //查看当前是否在修练状态
            if (Worker.InBuilding == null || Worker.InBuilding.TagData.CheckTag("BasePractice") <= 0)
            {
                // Free practice searches only 10 cells for a building, scheduled practice 100.
                BuildingThing building = Worker.map.Things.FindBuilding(Worker, freepractice?10:100, "BasePractice");
                if (building != null)
                {
                    f = true;
                    //不在筑基室
                    int pos = building.CheckWorkSpace();
                    lis.Add(new ToilLockWorkSpace(building, pos));
                    lis.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, pos));
                    lis.Add(new ToilJump2Building(building, pos));
                   
                }
            }

            // Rechecked so that a worker already seated in a practice building also skips the
            // stand-spot search.
            if (Worker.InBuilding != null && Worker.InBuilding.TagData.CheckTag("BasePractice") > 0)
            {
                f = true;
            }

            if(!f)
            {
              
                //目标房子距离太远 找个附近的地方站桩
                int standpos = 0;
                List<int> scope = Worker.map.GetActivityScope();
                standpos = scope[World.RandomRange(0, scope.Count)];
                // A random spot is used only if the worker can stay there, its squared distance is
                // at most 200 (about 14 cells) and a path exists. Otherwise the worker practises
                // where it stands.
                if (Worker.CheckKeyStayOK(standpos) && GridMgr.Inst.sqrDistance(standpos, Worker.Key) <= 200 && Worker.map.CheckPath(Worker, standpos, g_emPathEndMode.OnPos, true,true) != 0)
                {
                    lis.Add(ToilGoto.GotoGrid(standpos, g_emPathEndMode.OnPos));
                }
            }


            lis.Add(new ToilBasePractice(freepractice));

            return lis;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
