/*
 * Locks or unlocks one work space of a building for the npc, and completes on entry. With no index
 * given, it asks CheckWorkSpace for a free space and fails the toil when none is found. A lock
 * registers a job-finish handler that releases the same space. After a load, that handler is added
 * again for running or succeeded toils.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilLockWorkSpace : ToilBase
    {
        /// <summary>
        /// Not serialized; saved as its ID in nP1 and found again in OnAfterLoad.
        /// </summary>
        BuildingThing m_cBuilding;

        [JsonProperty]
        int lockspacekey = -1;

        [JsonProperty]
        bool Unlock;

        public ToilLockWorkSpace() { }

        public ToilLockWorkSpace (BuildingThing building, int index = -1, bool unlock = false) {
            m_cBuilding = building;
            Unlock = unlock;
            if (index != -1) {
                lockspacekey = index;
            }
        }

        public override bool AlwaysSave {
            get {
                return true;
            }
        }
        
        protected override void OnGetSaveData(SL_Toil data) {
            if (m_cBuilding != null) {
                data.nP1 = m_cBuilding.ID;
            }
        }
        
        protected override void OnAfterLoad(SL_Toil data) {
            // A missing building leaves this field null; the re-registered handler below still
            // dereferences it when the job ends.
            m_cBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            //如果是活跃TOIL需设置中断退出建筑等待状态
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded) {
                if (!Unlock) {
                    Job.EventJobFinish += (job, state) => {
                        m_cBuilding.LockWorkSpace(npc, lockspacekey, true);
                       
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit) {
            if (m_cBuilding == null) {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }

            if (Unlock) {
                // The last argument true releases the space, false locks it.
                m_cBuilding.LockWorkSpace(npc, lockspacekey , true);
            } else {

                if (lockspacekey == -1) {
                    lockspacekey = m_cBuilding.CheckWorkSpace(false);
                    // The toil fails without locking when G_LogProcessError returns true for the
                    // check lockspacekey != -1.
                    if(GException.G_LogProcessError(lockspacekey != -1)) {
                        m_bDid = false;
                        unit.IsFinished = true;
                        return;
                    }
                }
                m_cBuilding.LockWorkSpace(npc, lockspacekey, false);
                // The handler reads lockspacekey, so it releases whichever space was finally
                // chosen.
                Job.EventJobFinish += (job, state) => {
                    
                    m_cBuilding.LockWorkSpace(npc, lockspacekey, true);
                };
            }
            unit.IsFinished = true;
            m_bDid = true;
        }

        protected override void OnStepToil(float dt, KStateQUnit unit) { }

        protected override void OnLeaveToil(KStateQUnit unit) { }

    }
}
