/*
 * A toil step where the NPC investigates a plant for a fixed time. The plant then drops its loot
 * to the NPC and is removed from the world. The plant reference is not a JSON property; it is
 * saved as an ID in the toil save data and found again after loading.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilSeach : ToilBase
    {
        PlantThing plant;

        public ToilSeach()
        {
        }
        public ToilSeach(PlantThing p)
        {
            plant = p;
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            if (plant != null)
                data.nP1 = plant.ID;
        }
        protected override void OnLoadSaveData(SL_Toil data)
        {

        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            // A missing or non-plant ID leaves plant null, which ends the step at its next tick.
            plant = ThingMgr.Instance.FindThingByID(data.nP1) as PlantThing;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            float time = 5;

            SetProgress(unit.keeptime / time);

            // Finishes after 5 of keeptime, or at once if the plant is gone or invalid; m_bDid is
            // set in both cases.
            if (unit.keeptime >= time
            || plant == null || !plant.IsValid)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (!m_bDid)
                return;
            // This validity check is what keeps a vanished plant from being searched, since m_bDid
            // is true either way.
            if (plant != null && plant.IsValid)
            {
                int key = plant.Key;
                RandomSeach(key);
            }
        }
        void RandomSeach(int key)
        {
            plant.DoDrop(npc, true);
            ThingMgr.Instance.RemoveThing(plant);
        }
        public override string GetDesc()
        {
            return string.Format("调查:{0}", plant.GetName());

        }
        public override string GetToilKey()
        {

            return "seach";
        }
         public override string ToilAnimation
        {
            get
            {
                return "gain";
            }
        }
    }
}
