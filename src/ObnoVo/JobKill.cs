/*
 * Walks a worker to an NPC and kills it with a 1.1s action unless it is already a corpse. The
 * NPC's ID is saved so that the kill callback can find it again by ID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobKill : JobBase
    {
        /// <summary>
        /// This reference is not serialized. Npcid is the saved link, and _Kill resolves the NPC
        /// through it.
        /// </summary>
        private Npc npc;
        [JsonProperty]
        public int Npcid;
        public JobKill()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // objs[0] must be an Npc. If it is missing or of another type, reading npc.ID throws.
            npc = objs[0] as Npc;
            Npcid = npc.ID;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> result = new List<ToilBase>();
            result.Add(ToilGoto.GotoThing(npc, g_emPathEndMode.Touch, 0, false, "前往"));
            // This if guards only the next line, so a corpse gets the walk toil but no kill step.
            if(npc.IsCorpse == false)
            result.Add(new ToilDo(nameof(_Kill), 1.1f, "击杀", "kszdpugong4"));
            return result;
        }

        public static void _Kill(ToilDo data,bool did)
        {
            // Looks the victim up by Npcid. If it no longer exists, nothing happens.
            var npc = ThingMgr.Instance.FindThingByID((data.Job as JobKill).Npcid) as Npc;
            if (npc != null)
            {
                // LastHit is set to data.npc's ID and DieCause names the worker before Kill runs,
                // so the death records both.
                npc.FightBody.LastHit = data.npc.ID;
                npc.DieCause = string.Format("被{0}击杀", data.Job.Worker.GetName());
                npc.PropertyMgr.BodyData.Kill(null, false);
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                this.CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
