/*
 * Makes the worker face a target and idle for a while, tied to the job whose ID is FromJob: when
 * that job finishes, this one ends, and when this one fails, that job is interrupted. Init takes
 * the target, the duration, the description and, optionally, FromJob, a toil animation and a flag.
 * The toils walk to within 0.5 of the target when the worker can act, idle while facing it and,
 * under a parent job whose current toil is not a walk, walk back to the starting grid. On leave
 * the captured animation is replayed, and with the Apprentice flag a successful run also finishes
 * FromJob.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    //面向idle
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFaceIdle : JobBase
    {
        /// <summary>
        /// Not a JsonProperty; saved through nP1 and looked up again after loading.
        /// </summary>
        public Thing Target;
        [JsonProperty]
        public string Desc = "面向";
        [JsonProperty]
        public float T;
        /// <summary>
        /// ID of the job whose finish ends this one; 0 is the default.
        /// </summary>
        [JsonProperty]
        public int FromJob;
        /// <summary>
        /// True only while the Idle toil runs, so a finish of FromJob can end that idle normally.
        /// </summary>
        [JsonProperty]
        public bool Idling = false;
        
        /// <summary>
        /// Grid recorded when a walk back is added; 0 means no walk back was planned.
        /// </summary>
        [JsonProperty]
        public int Okey = 0;
        /// <summary>
        /// Animation the worker had when the toils were built, replayed in OnLeaveJob.
        /// </summary>
        [JsonProperty]
        public string ani = null;
        [JsonProperty]
        public string toilani;
        [JsonProperty]
        public string Flag;

        public JobFaceIdle() {
        }

        protected override void OnInit(params object[] objs) {
            Target = null;
            Desc = "面向";
            T = 0;
            FromJob = 0;
            Idling = false;

            Okey = 0;
            ani = null;

            // objs[1] and objs[2] are cast without length checks, so at least three arguments are
            // needed; objs[0] may be null when there is no target.
            if (objs[0] != null) {
                Target = objs[0] as Thing;
            }
            T = (float)objs[1];
            Desc = (string)objs[2];
            if (objs.Length >= 4) {FromJob = (int)objs[3];}
            if (objs.Length >= 5) {toilani = (string)objs[4];}
            if (objs.Length >= 6) {Flag = (string)objs[5];}
        }

        protected override bool OnCheckFaildCondition() {
            return true;
        }

        protected override void OnGetSaveData(SL_Job data)
        {
            if (Target != null)
            {
                data.nP1 = Target.ID;
            }
            else
            {
                // A job without a target cannot be saved meaningfully, so it is logged and
                // interrupted.
                KLog.Err("Target == null");
                InterruptJob("Error", false);
            }

        }

        protected override void OnAfterLoad(SL_Job data)
        {
            JobBase frjob = JobMgr.Instance.FindJobByID(FromJob);
            // Only a running job subscribes again to FromJob's finish after loading.
            if (frjob != null && this.State == g_emJobToilState.Runing) {
                frjob.EventJobFinish += OnEventCurJobFinish;
            }
            Target = ThingMgr.Instance.FindThingByID(data.nP1);
        }

        protected override void OnEnterJob(KStateQUnit unit) {
            base.OnEnterJob(unit);
            JobBase frjob = JobMgr.Instance.FindJobByID(FromJob);
            if (frjob != null) {
                frjob.EventJobFinish += OnEventCurJobFinish;
            }
        }
        private void OnEventCurJobFinish(JobBase finishjob, g_emJobToilState jbstate){
            if (Idling) {
                // Finishing the idle toil lets the job end normally instead of being interrupted.
                GetCurToil().FinishToil();//除非是正在idling，否则stepjob会最后执行目光转向而导致不自然
            }else
            InterruptJob("JobFinish", true);
        }

        protected override List<ToilBase> GetToilList() {
            List<ToilBase> tlist = new List<ToilBase>();

            ani = Worker.CurAni;
            if (Target != null && Worker.CanDoAction) {
                tlist.Add(ToilGoto.GotoThing(Target, g_emPathEndMode.Touch, 0, true).SetMinDis(.5f));
            }
            
            tlist.Add(new ToilIdle(T, false, Desc, toilani, false).SetFlag("Idle"));

            // With a parent job, a walking parent gets FindPathFlag called on its toil; otherwise
            // the current grid is stored in Okey and a walk back to it is appended.
            if (ParentJobID > 0)
            {
                JobBase forjob = JobMgr.Instance.FindJobByID(ParentJobID);
                if (forjob.GetCurToil() is ToilGoto)
                {
                    (forjob.GetCurToil() as ToilGoto).FindPathFlag();
                }
                else
                {
                    Okey = Worker.Key;
                    tlist.Add(ToilGoto.GotoGrid(Worker.Key, g_emPathEndMode.OnPos));
                }
            }
            
            return tlist;
        }

        protected override void OnToilBegin(ToilBase toil) {
            base.OnToilBegin(toil);
            if (toil.Flag == "Idle") {
                Idling = true;
                if (Target != null) {
                    Worker.view.Face2Pos(Target.ViewPos);
                }
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit) {
            JobBase frjob = JobMgr.Instance.FindJobByID(FromJob);
            if (frjob != null) {
                // Unsubscribes before interrupting FromJob below, so its finish does not call back
                // into this job.
                frjob.EventJobFinish -= OnEventCurJobFinish;
            }

            if (CMD != null)
            {
                CMD.FinishCommand(false);
            }
            //目光不续
            if (Did == false && frjob != null) {
                frjob.InterruptJob("FaceIdle Faild!", true);
            }
            // A failed run that left the grid in Okey interrupts the parent; success, or a failure
            // on the same grid, replays the saved animation.
            if (Did == false && ParentJobID > 0 && Okey > 0 &&
                     Worker.Key != Okey)
            {
                JobMgr.Instance.FindJobByID(ParentJobID).InterruptJob("FaceIdle Faild!", true);
            }
            else
            {
                //在位置上
                Worker.PlayAnimation(ani);
            }

            // Only a successful run with this flag finishes FromJob.
            if (Did && Flag == "Apprentice") {
                JobBase frjob2 = JobMgr.Instance.FindJobByID(FromJob);
                if (frjob2 != null) {
                    frjob2.FinishJob();
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (toil.Flag == "Idle") {
                Idling = false;
            }
        }
    }
}
