/*
 * An NPC installs a building: the toil looks the building up by ID, starts its build animation
 * facing it, and advances progress each step until elapsed time reaches the building's required
 * work divided by the NPC's efficiency. Workload adds up efficiency times time and becomes
 * building skill experience when the toil ends. Only the building ID and Workload are saved, and
 * the building is looked up again after load.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Modifier;


namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilSetupBuilding : ToilBase
    {
        BuildingThing building;
        [JsonProperty]
        float Workload;
        /// <summary>
        /// World time of the last check for a better job, so checks run at most once every 5
        /// seconds; this is not saved.
        /// </summary>
        float newjobT;
        public ToilSetupBuilding()
        {

        }
        public ToilSetupBuilding(int _buildingid)
        {
            building = ThingMgr.Instance.FindThingByID(_buildingid) as BuildingThing;
        }
        public override string ToilAnimation
        {
            get
            {
                if (World.RandomRate(0.5f))
                    return "CutStone";
                return "wakeng";
            }
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            // The ID saved in nP1 is read back in OnAfterLoad.
            data.nP1 = building.ID;
        }
        protected override void OnLoadSaveData(SL_Toil data)
        {
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            building = ThingMgr.Instance.FindThingByID(data.nP1) as BuildingThing;
            // The build animation is restored only if the toil was running when saved.
            if (State == g_emJobToilState.Runing)
            {
                building.View.CreateBuildAni();
            }
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            building.View.CreateBuildAni();
            npc.view.Face2Pos(building.ViewPos);
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // If the building is gone or invalid, the toil ends without success.
            if(building==null||!building.IsValid){
                 m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            if (unit.keeptime > 48 && World.Instance.TolSecond - newjobT >= 5.0f)
            {
                //时限
                newjobT = World.Instance.TolSecond;
                var njob = npc.JobEngine.TryFindJob();
                // A smaller BehavioursSort preempts this toil.
                if (njob != null && njob.BehavioursSort < this.Job.BehavioursSort)
                {
                    //判断是否有更优先的行为
                    unit.IsFinished = true;
                    return;
                }
                if(World.RandomRate(0.5f))
                    npc.PlayAnimation("CutStone", true);
                else
                    npc.PlayAnimation("wakeng", true);
            }

            float effi = npc.GetWorkEfficiency(Job) * npc.GetProperty("ConstructionSpeed") * 0.3f;
            Workload += effi * dt;
            // Effi is recomputed every step, so the time target moves if properties change;
            // WorkToMake 30 at effi 0.6 needs 50 seconds.
            float time = building.def.Building.BeMade.WorkToMake / effi;
            SetProgress(unit.keeptime / time);
            building.View.UpdateBuildAnis(unit.keeptime / time);
            if (unit.keeptime >= time)
            {
                unit.IsFinished = true;
                m_bDid = true;
                return;
            }

        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (World.RandomRate(npc.GetProperty("ConstructInjuredChance")))
                Job.RandomDamage();
            float excontent = 1;
            excontent = npc.GetProperty("WorkKindEXPContent_Build");
            // Experience equals the content multiplier times the accumulated Workload.
            npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Building, excontent * Workload);
            Job.DoLoveJob();

            if (building != null && building.View != null)
                building.View.DestoruAni();

        }
        public override string GetDesc()
        {

            return string.Format("安装建筑:{0}", building.GetName());
        }
        public override string GetToilKey()
        {

            return "setupbuilding";
        }
    }
}
