/*
 * Hunts an NPC in stages. First a nested JobFight runs in hunting mode against the command's
 * owner. When the fight succeeds and the quarry is no longer a valid fight body, the command is
 * finished and the job appends toils to walk up, kill it if it is still alive, and slaughter it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobHunting : JobBase
    {
        public JobHunting()
        {
        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> result = new List<ToilBase>();
            // Passes the owner's ID and hunting = true as JobFight's two OnInit arguments.
            result.Add(new ToilDoJob(JobMgr.Instance.CreateJob("JobFight", null, CMD.OwnerThing.ID, true)).SetFlag("Fight"));
            return result;
        }

        public static void _Kill(ToilDo data,bool did)
        {
            // Called by the ToilDo named "_Kill". It triggers the "Hunting" story and kills the
            // owner NPC, giving a reason string built from the worker's name.
            Npc npc = data.Job.CMD.OwnerThing as Npc;
            NpcMgr.Instance.TriggerNpcStory("Hunting", data.Job.Worker, npc, npc.GetName());
            npc.PropertyMgr.BodyData.Kill(string.Format("被{0}屠宰", data.Job.Worker.GetName()));
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {

            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if(toil.Flag == "Fight")
            {
                // NeedCMD is cleared before finishing the command, and the follow-up toils run
                // without that command.
                if(state == g_emJobToilState.Succeeded && CMD.OwnerThing.FightBody.FB_IsVaild(null, true) == false)
                {
                    NeedCMD = false;
                    CMD.FinishCommand(false);
                    var toil1 = ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, "前往");
                    AddToil(toil1);
                    // FogFind is set after AddToil on the same object, so the queued move ignores
                    // fog.
                    toil1.FogFind = false;
                    // A dead quarry skips the 2s kill step and goes straight to slaughter.
                    if (CMD.OwnerThing.IsDeath == false)
                    {
                        AddToil(new ToilDo(nameof(_Kill), 2, "击杀", "kszdpugong4"));
                    }
                    AddToil(new ToilSlaughter(CMD.OwnerThing as Npc));
                    return;
                }
            }
        }
    }
}
