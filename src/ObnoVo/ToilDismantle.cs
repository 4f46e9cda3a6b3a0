/*
 * Dismantles a building once the NPC has worked long enough. The needed time comes from the
 * building's WorkToMake and the NPC's BuildingRemoveSpeed. On a completed, still-valid target,
 * leaving calls DoDismantle and DoLoveJob. The building is saved only as its ID in nP1, and no
 * other field is JSON-serialized.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 拆除建筑，返还部分材料
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilDismantle : ToilBase
    {
        /// <summary>
        /// Saved by ID through OnGetSaveData and resolved again in OnAfterLoad.
        /// </summary>
        BuildingThing building;

        public ToilDismantle()
        {
        }

        public ToilDismantle(BuildingThing b)
        {
            building = b;
        }

        public override string ToilAnimation
        {
            get { return "assemble"; }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (building != null)
                data.nP1 = building.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            building = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (building == null || !building.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            npc.view.Face2Pos(building.ViewPos);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (!building.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Required seconds are WorkToMake / (efficiency * BuildingRemoveSpeed). For example,
            // WorkToMake 60 with efficiency 1 and speed 2 needs 30 seconds. It is recomputed each
            // step.
            float time = building.def.Building.BeMade.WorkToMake / (npc.GetWorkEfficiency(Job) * npc.GetProperty("BuildingRemoveSpeed"));
            SetProgress(unit.keeptime / time);
            if (unit.keeptime < time)
                return;
            m_bDid = true;
            unit.IsFinished = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // DoDismantle and DoLoveJob run only after a full timer and only if the building is
            // still valid.
            if (!m_bDid || building == null || !building.IsValid)
                return;
            building.DoDismantle();
            Job.DoLoveJob();
        }

        public override string GetDesc()
        {
            return string.Format("拆除:{0}", building != null ? building.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "dismantle";
        }
    }
}
