/*
 * Lets a worker restore another NPC's removed body parts. The worker walks to the target NPC and
 * spends 30 seconds in a build-body idle. If the job completed, the target's top-level removed
 * parts that are not meridians are revived. The target then gains a mood and favour toward the
 * worker, and the command is finished.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobBuildBody : JobBase
    {
       
        public JobBuildBody()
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
            CommandBuildBody cmd = CMD as CommandBuildBody;
            // The target is looked up by the command's NpcID each time the toil list is built.
            Npc target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;

            return new List<ToilBase>()
            {
                new ToilFaceIdle(target.ID, Worker.ID, 9999, "接受铸体", false, "dazuo"),
                ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0,true).SetMinDis(1f),
                new ToilIdle(30, false, "铸体", "chuangong1").SetFlag("Begin"),
            };
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Parts are revived only when Did is set; the command is finished either way.
            if (Did)
            {
                CommandBuildBody cmd = CMD as CommandBuildBody;
                var lis = cmd.npc.PropertyMgr.BodyData.RemovedParts;
                var tmp = new List<NpcBodyData.NpcBodyPart>();
                foreach(var v in lis)
                {
                    // A part whose parent is also removed is skipped, and so are meridian parts.
                    // If an arm and its hand are both removed, only the arm is passed to
                    // RevivePart.
                    if ((v.Parent != null && lis.Contains(v.Parent)) || v.def.Kind == g_emBodyPartKind.Meridian)
                        continue;

                    tmp.Add(v);
                }

                // Revives from the copied list, so RemovedParts is not being enumerated while
                // parts are revived.
                foreach(var v in tmp)
                {
                    cmd.npc.PropertyMgr.BodyData.RevivePart(v);
                }

                cmd.npc.AddMood("BuildBody");
                cmd.npc.AddFavour(Worker, "ThankTreat");

            }
            CMD.FinishCommand();
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if(toil.Flag == "Begin")
            {
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
