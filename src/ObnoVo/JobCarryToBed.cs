/*
 * Has a worker carry the command's owning Npc into the building held in WorkParam0, then starts
 * JobMoveToBed on that Npc. When the Npc is not yet in that building, the worker reserves a
 * workspace, walks to the Npc, picks it up, walks to the workspace and sets the Npc down, and
 * _OnToilDo places the Npc into the building there. When the Npc is already in that building, only
 * the final step runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCarryToBed : JobBase
    {
        protected override void OnInit(params object[] objs)
        {
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            BuildingThing InBuilding = CMD.WorkParam0 as BuildingThing;

            Npc npc = CMD.OwnerThing as Npc;

            // With a null building the Npc is still picked up and set down, but no workspace is
            // reserved and no P1 is stored.
            if(npc.InBuilding != InBuilding)
            {
                int workspace = 0;
                if(InBuilding != null)
                {
                    workspace = InBuilding.CheckWorkSpace(false);
                    list.Add(new ToilLockWorkSpace(InBuilding, workspace));
                }

                list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch));

                list.Add(new ToilPickUpNpc(CMD.OwnerThing as Npc, false));

                if (InBuilding != null)
                {
                    list.Add(ToilGoto.GotoThing(InBuilding, g_emPathEndMode.Touch, workspace));
                    list.Add(new ToilLockWorkSpace(InBuilding, workspace, true));
                }

                list.Add(new ToilPickUpNpc(null, true));

                if (InBuilding != null)
                {
                    // The building is stored by ID and looked up again when the step runs.
                    list.Add(new ToilDo("_OnToilDo")
                    {
                        P1 = ExParam.Create(workspace),
                        P2 = ExParam.Create(InBuilding.ID),
                    });
                }
                else
                {
                    list.Add(new ToilDo("_OnToilDo"));
                }
            }
            else
            {
                list.Add(new ToilDo("_OnToilDo"));
            }

            return list;
        }

        public static void _OnToilDo(ToilDo data, bool did)
        {
            Npc npc = data.Job.CMD.OwnerThing as Npc;

            // P1 is only present when a building was given, so a null building skips the jump into
            // it.
            if (data.P1 != null)
            {
                int workspace = data.P1.Get<int>();
                BuildingThing InBuilding = ThingMgr.Instance.FindThingByID(data.P2.Get<int>()) as BuildingThing;
                npc.JumpInBuilding(InBuilding, workspace, true);
            }
            // On every path the carried Npc's own job engine then begins JobMoveToBed.
            npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobMoveToBed"));
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
