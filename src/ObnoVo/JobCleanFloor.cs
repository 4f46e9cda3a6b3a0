/*
 * Sends the worker onto the command owner's grid, holding the move lock, and idles there for a
 * time that shrinks as CleanSpeed rises; the command is finished on success.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCleanFloor : JobBase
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
            // Mathf.Lerp clamps its factor to 0..1, so the time runs from 10 at CleanSpeed 0 down
            // to 1 at 1.7 or more; CleanSpeed 0.85 gives 5.5.
            return new List<ToilBase>()
            {
                ToilGoto.GotoGrid(CMD.OwnerThing.Key, g_emPathEndMode.OnPos, null).SetMoveLock(true),
                new ToilIdle(Mathf.Lerp(10,1,Worker.GetProperty("CleanSpeed") / 1.7f), false, "扫地","Saodi")
            };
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
