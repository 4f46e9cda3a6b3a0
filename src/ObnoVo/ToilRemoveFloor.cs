/*
 * A toil step where the NPC removes the floor at a stored map key, taking longer the lower its
 * work efficiency for the job; the terrain is removed only once the step has completed.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Modifier;


namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilRemoveFloor : ToilBase
    {
        [JsonProperty]
        private int key;
        public ToilRemoveFloor()
        {

        }
        public ToilRemoveFloor(int k)
        {
            key=k;
        }
        public override string ToilAnimation
        {
            get
            {
                return "wakeng";
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {

        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // The duration is 24 divided by efficiency, so efficiency 2 gives 12 and 0.5 gives 48.
            float p=24/npc.GetWorkEfficiency(Job);
            SetProgress(unit.keeptime / p);
            if (unit.keeptime >= p)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Only a completed step removes the floor, so an interrupted one leaves it in place.
            if (m_bDid)
                npc.map.Terrain.RemoveTerrain(key);
        }

        public override string GetDesc()
        {
            return string.Format("移除地板");
        }
        public override string GetToilKey()
        {

            return "removefloor";
        }

    }
}
