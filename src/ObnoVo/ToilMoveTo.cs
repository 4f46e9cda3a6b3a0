/*
 * Moves the npc in a straight line toward a grid cell's world position at 5 units per second. It
 * succeeds when less than one step of distance remains. Entry asserts that the npc is not inside a
 * building.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo {

    /// <summary>
    /// Npc没有寻路组件的临时取代 Toil
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilMoveTo : ToilBase {

        [JsonProperty]
        int nextgrid;

        public ToilMoveTo()  { }

        public ToilMoveTo(int key) {
            nextgrid = key;
        }

        protected override void OnEnterToil(KStateQUnit unit) {
            GException.G_Assert(GetActor().InBuilding == null);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            var npc = GetActor();

            Vector3 target = npc.world.Key2Position(nextgrid);
            npc.SetPostion(Vector3.MoveTowards(npc.Pos, target, 5 * dt));

            // Example: at dt 0.02 the step length is 0.1, so the toil ends once the npc is within
            // 0.1 of the target. MoveTowards never overshoots it.
            if (Vector3.Distance(npc.Pos, target) < 5 * dt)
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit){}

    }
}
