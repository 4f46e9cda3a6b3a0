/*
 * Drives an NPC's construction of one BuildingThing. On entry it checks the target and starts the
 * build animation. Each step passes the NPC's efficiency to BuildingThing.Build and copies
 * BuildPercentage into progress and the view. On leaving it rolls for injury, grants building
 * experience from Workload and removes the animation. Only Workload is JSON-serialized; the
 * building is saved as its ID in nP1.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 建造：材料到齐的建筑投入工作量直到完成
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilBuild : ToilBase
    {
        /// <summary>
        /// Not serialized with the toil; OnGetSaveData writes its ID and OnAfterLoad resolves it
        /// again through ThingMgr.
        /// </summary>
        BuildingThing building;
        /// <summary>
        /// Running sum of effi * dt, so it measures effort rather than time. For example,
        /// efficiency 1.5 for 4 seconds adds 6, which OnLeaveToil multiplies by
        /// WorkKindEXPContent_Build.
        /// </summary>
        [JsonProperty]
        float Workload;

        public ToilBuild()
        {
        }

        public ToilBuild(BuildingThing b)
        {
            building = b;
        }

        public override string ToilAnimation
        {
            get
            {
                // Chooses a clip through RandomRate(0.5f) on every read, so two reads can return
                // different clips.
                if (World.RandomRate(0.5f))
                    return "CutStone";
                return "wakeng";
            }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (building != null)
                data.nP1 = building.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            building = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            // The animation is rebuilt only when the toil was running at save time and its
            // building still has a view.
            if (State == g_emJobToilState.Runing && building != null && building.View != null)
                building.View.CreateBuildAni();
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (building == null || !building.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            if (building.View != null)
                building.View.CreateBuildAni();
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
            float effi = npc.GetWorkEfficiency(Job) * npc.GetProperty("ConstructionSpeed");
            Workload += effi * dt;
            // Build gets the same efficiency and dt and reports completion. Success depends on
            // that return value, not on Workload.
            bool end = building.Build(effi, dt);
            SetProgress(building.BuildPercentage);
            if (building.View != null)
                building.View.UpdateBuildAnis(building.BuildPercentage);
            if (end)
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // The injury roll and the experience grant run however the toil ended; only DoLoveJob
            // requires m_bDid.
            if (World.RandomRate(npc.GetProperty("ConstructInjuredChance")))
                Job.RandomDamage();
            npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Building, npc.GetProperty("WorkKindEXPContent_Build") * Workload);
            if (m_bDid)
                Job.DoLoveJob();
            if (building != null && building.View != null)
                building.View.DestoruAni();
        }

        public override string GetDesc()
        {
            return string.Format("建造:{0}", building != null ? building.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "build";
        }
    }
}
