/*
 * Harvests a plant. The npc faces the plant on entry, and progress grows with elapsed time against
 * the harvest work divided by the npc's work efficiency and harvest speed. On a successful leave
 * the plant yields output scaled by the npc's yield property and the event driver's drop bonus,
 * farming experience is awarded, and DoLoveJob runs. The plant is saved by ID in nP1 and looked up
 * again after load.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;



namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilHarvest : ToilBase
    {
        private PlantThing plant;

        public ToilHarvest()
        {
        }

        public ToilHarvest(PlantThing p) => plant = p;

        public override string ToilAnimation => "gain";

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (plant != null)
                data.nP1 = plant.ID;
        }

        protected override void OnAfterLoad(SL_Toil data) => plant = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as PlantThing;

        protected override void OnEnterToil(KStateQUnit unit) => npc.view.Face2Pos(plant.ViewPos);

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // A missing plant ends the toil as done; leave then awards zero experience and still
            // calls DoLoveJob.
            if (plant == null)
            {
                unit.IsFinished = true;
                m_bDid = true;
                return;
            }
            // For example, HarvestWork 60, efficiency 1.5 and speed 2 give a 20-second harvest.
            float num = plant.def.Harvest.HarvestWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("PlantHarvestSpeed"));
            SetProgress(unit.keeptime / num);
            // An invalid plant also ends the toil as done, so leave skips DoHarvest but still
            // grants experience.
            if (unit.keeptime < num && plant != null && plant.IsValid)
                return;
            unit.IsFinished = true;
            m_bDid = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (!m_bDid)
                return;
            if (plant != null && plant.IsValid)
            {
                plant.DoHarvest(npc, true, npc.GetProperty("PlantHarvestYieldEfficiency") * (1f + GameEventMgr.Instance.GetCurDriver().DropAddp));
            }
            // Experience is the property times HarvestWork, given even when the plant is no longer
            // valid.
            int num1 = plant != null ? plant.def.Harvest.HarvestWork : 0;
            float num2 = npc.GetProperty("WorkKindEXPContent_Harvest");
            npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Farming, num2 * num1);
            Job.DoLoveJob();
        }

        public override string GetDesc() => string.Format("收获:{0}", plant.GetName());

        public override string GetToilKey() => "harvest";
    }
}
