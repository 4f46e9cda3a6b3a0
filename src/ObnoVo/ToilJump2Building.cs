/*
 * Moves an npc into a building's work space, or out of one when built with the jump-out flag.
 * Entering locks the space, marks the npc as inside and starts a child ToilGoto toward the space's
 * position. Each step drives that child, GoToilFinish stores its outcome in finish, and the
 * following step turns that outcome into m_bDid and completion. After a successful entry, leaving
 * places the npc on the space, turns it and starts a work animation. The building is saved as its
 * ID in nP1 and looked up again after a load.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilJump2Building : ToilBase
    {
        /// <summary>
        /// Not serialized; OnAfterLoad rebuilds it from the ID that OnGetSaveData writes into nP1.
        /// </summary>
        BuildingThing m_cBuilding;

        [JsonProperty]
        int spaceindex;
        [JsonProperty]
        bool jumpout;

        [JsonProperty]
        ToilGoto Toil;
        /// <summary>
        /// Stays Runing until the child goto reports through GoToilFinish. It is not serialized, so
        /// after a load it starts again as Runing.
        /// </summary>
        g_emJobToilState finish = g_emJobToilState.Runing;

        public ToilJump2Building() { }

        public ToilJump2Building(BuildingThing building, int index, bool jt = false) {
            m_cBuilding = building;
            spaceindex = index;
            jumpout = jt;
        }

        public override bool AlwaysSave {
            get {
                return true;
            }
        }

        /// <summary>
        /// Handler for the child goto's FinishEvent. Any result other than Succeeded releases the
        /// space (LockWorkSpace with true) and pulls the npc back out, so a failed walk leaves
        /// neither the space held nor the npc inside.
        /// </summary>
        void GoToilFinish(ToilBase toil, g_emJobToilState state) {
            if (state!= g_emJobToilState.Succeeded) {
                m_cBuilding.LockWorkSpace(npc, spaceindex, true);
                npc.JumpOutFromBuilding(false);
            }
            finish = state;
        }


        
        protected override void OnGetSaveData(SL_Toil data) {
            if (m_cBuilding != null) {
                data.nP1 = m_cBuilding.ID;
            }
        }
        
        protected override void OnAfterLoad(SL_Toil data) {
            // The `as` cast leaves the field null when the saved ID no longer resolves to a
            // BuildingThing.
            m_cBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            // The child's job, npc and finish handler are not serialized, so they are wired again
            // before its own AfterLoad runs.
            if (Toil!=null) {
                Toil.Job = Job;
                Toil.npc = npc;
                Toil.FinishEvent += GoToilFinish;
                Toil.AfterLoad();
            }
            //如果是活跃TOIL需设置中断退出建筑等待状态
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded) {
                // The job-finish handler added on entry is lost on save, so it is added again
                // here, but only when this toil had jumped in and m_bDid is set.
                if (!jumpout && m_bDid) {
                    Job.EventJobFinish += (job, state) => {
                        if (state != g_emJobToilState.Succeeded) {
                            npc.JumpOutFromBuilding(false);
                        }
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit) {

            // A jump-out toil, or a missing building, takes the else branch instead.
            if (!jumpout && m_cBuilding != null) {
                // Immediately is passed as the path end mode. The space is locked and the npc
                // marked as inside before it has walked there.
                Toil = ToilGoto.GotoPosition(m_cBuilding.GetWorkSpacePos(spaceindex), g_emPathEndMode.Immediately, null);
                Toil.FinishEvent += GoToilFinish;
                Toil.Job = Job;
                Toil.npc = npc;

                m_cBuilding.LockWorkSpace(npc, spaceindex, true);
                npc.JumpInBuilding(m_cBuilding, spaceindex, false);
                // Any job ending other than Succeeded takes the npc back out of the building.
                Job.EventJobFinish += (job, state) => {
                    if (state != g_emJobToilState.Succeeded) {
                        npc.JumpOutFromBuilding(false);
                    }
                };
            }
            else {
                // The jump-out path succeeds on entry without any stepping.
                npc.JumpOutFromBuilding(false);
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit) {
            if (Toil != null) {
                Toil.Step(dt);
            }
            
            // Example: if the child walk fails, GoToilFinish sets finish to that failed state, so
            // m_bDid becomes false here and the toil ends. A success sets m_bDid to true.
            if (finish != g_emJobToilState.Runing) {
                m_bDid = finish == g_emJobToilState.Succeeded;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit) {
            // Only after a successful jump in does the npc snap to the exact work-space position.
            if (!jumpout && m_bDid && m_cBuilding != null) {
                Vector3 pos = m_cBuilding.GetWorkSpacePos(spaceindex);
                npc.SetPostion(pos, false);
                float ang = m_cBuilding.GetWorkSpaceAng(spaceindex);
                // A nonzero angle set for the space wins; zero falls back to facing the building's
                // view position.
                if (ang != 0) {
                    npc.view.Face2Pos(ang);
                } else {
                    npc.view.Face2Pos(m_cBuilding.ViewPos, true);
                }
                
                if (!string.IsNullOrEmpty(m_cBuilding.def.Building.WorkAnimation)) {
                    // WorkAnimation holds comma-separated names, and one is chosen at random with
                    // World.RandomRange over the split array.
                    string[] ss = m_cBuilding.def.Building.WorkAnimation.Split(',');
                    npc.PlayAnimation( ss[World.RandomRange(0, ss.Length)], true);
                }

            }
        }

        public override string GetDesc() {
            return "进入建筑";
        }
    }
}
