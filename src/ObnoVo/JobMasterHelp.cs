/*
 * Makes the worker go to a CommandBrokenNeck's target grid and then idle with no time limit,
 * flagged Help. When that idle begins, the command's owner gets the Sys_MasterHelp modifier and
 * gains favour toward the worker. Leaving the job removes the modifier again. Only the command and
 * owner IDs are saved; the command object is looked up again from its ID after loading.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMasterHelp : JobBase
    {
        [JsonProperty] int cmdid;
        [JsonProperty] int npcid;

        /// <summary>
        /// Not serialized. It is rebuilt in OnAfterLoad from cmdid, so any code that runs after a
        /// load depends on that lookup.
        /// </summary>
        private CommandBrokenNeck tcmd;


        public JobMasterHelp() : base() { }

        protected override void OnInit(params object[] objs)
        {
            // objs[0] must be a CommandBrokenNeck with an OwnerThing, because its ID and its
            // owner's ID are read at once.
            tcmd = objs[0] as CommandBrokenNeck;
            cmdid = tcmd.ID;
            npcid = tcmd.OwnerThing.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            tcmd = CommandMgr.Instance.FindCommandByID(cmdid) as CommandBrokenNeck;
        }

        protected override bool OnCheckFaildCondition()
        {
            // The job's condition is tied to the command: it reports whatever tcmd.IsValid
            // returns.
            return tcmd.IsValid();
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            return new System.Collections.Generic.List<ToilBase>
            {
                ToilGoto.GotoGrid(tcmd.targetkey, g_emPathEndMode.TouchOnly),
                    new ToilIdle(-1, false, "护法", "chuangong1", false).SetFlag("Help"),
            };
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Npc npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
            // Runs on every leave, even when the Help toil never began and the modifier was
            // therefore never added.
            npc.RemoveModifier("Sys_MasterHelp");
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag == "Help")
            {
                (tcmd.OwnerThing as Npc).AddModifier("Sys_MasterHelp", 1);
                (tcmd.OwnerThing as Npc).PropertyMgr.RelationData.AddFavour(Worker, "ThankHufa");
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }

    }
}
