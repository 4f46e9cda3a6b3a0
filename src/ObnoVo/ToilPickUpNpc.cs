/*
 * Picks up another npc or puts the carried one down, then waits 0.2 seconds of keeptime before
 * succeeding. Picking up registers a job-finish handler that puts the carried npc down when the
 * job does not succeed. Handlers are not saved, so the same handler is added again after a load
 * for pick-up toils that were running or had succeeded. The carried npc is saved as its ID in nP1.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilPickUpNpc : ToilBase
    {
        /// <summary>
        /// Not serialized; restored from nP1 after loading, and null if the ID no longer resolves
        /// to an Npc.
        /// </summary>
        Npc him;

        [JsonProperty]
        bool down;

        public ToilPickUpNpc()  { }

        public ToilPickUpNpc(Npc h, bool putdown = false)
        {
            him = h;
            down = putdown;
        }
        
        /// <summary>
        /// Returns true, marking this toil to be kept when the job is saved, so a reload can
        /// restore the put-down handler.
        /// </summary>
        public override bool AlwaysSave {
            get {
                return true;
            }
        }

        public override string ToilAnimation {
            get {
                return "gain";
            }
        }

        protected override void OnGetSaveData(SaveLoad.SL_Toil data)
        {
            if (him != null) {
                data.nP1 = him.ID;
            }
        }
        
        protected override void OnAfterLoad(SaveLoad.SL_Toil data) {
            him = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as Npc;
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded) {
                if (!down) {
                    Job.EventJobFinish += (job, state) => {
                        if (state != g_emJobToilState.Succeeded) {
                            npc.PutDownNpc();
                        }
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (down)
            {
                npc.PutDownNpc();
            }
            else
            {
                npc.PickNpc(him);
                // Only a job that does not succeed puts the carried npc down; on success the npc
                // keeps carrying it.
                Job.EventJobFinish += (job, state) => {
                    if (state != g_emJobToilState.Succeeded) {
                        npc.PutDownNpc();
                    }
                };
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Fixed 0.2 second duration, whatever the direction of the action.
            SetProgress(unit.keeptime / 0.2f);
            if (unit.keeptime >= 0.2f)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit) { }

        public override string GetDesc() {
            // Without a resolved npc there is no description.
            if(him != null) {
                if (down) {
                    return string.Format("放下:{0}", him.GetName());
                } else {
                    return string.Format("抱起:{0}", him.GetName());
                }
            }
            return null;
        }
        
    }
}
