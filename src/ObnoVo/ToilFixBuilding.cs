/*
 * Repairs a building by adding health each step until Hp reaches MaxHp. The rate would restore the
 * full MaxHp in a time derived from the building's WorkToMake and the NPC's ConstructionSpeed.
 * Progress follows the health ratio, and only a full repair calls DoLoveJob. The building is saved
 * by ID in nP1.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 修理受损的建筑，直到耐久回满
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilFixBuilding : ToilBase
    {
        /// <summary>
        /// Saved by ID through OnGetSaveData and resolved again in OnAfterLoad.
        /// </summary>
        BuildingThing building;

        public ToilFixBuilding()
        {
        }

        public ToilFixBuilding(BuildingThing b)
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
            //按建造工作量修复全部耐久
            float time = Mathf.Max(1, building.def.Building.BeMade.WorkToMake) / (npc.GetWorkEfficiency(Job) * npc.GetProperty("ConstructionSpeed"));
            // WorkToMake is floored at 1, then healing per step is MaxHp * dt / time, so a lightly
            // damaged building finishes sooner. For example, WorkToMake 40, efficiency 1 and speed
            // 2 give time 20, so MaxHp 100 heals 5 per second.
            building.AddHealth(building.MaxHp * dt / time, g_emDamageSource.Work);
            // Progress shows the current health ratio rather than elapsed time.
            SetProgress(building.Hp / building.MaxHp);
            if (building.Hp < building.MaxHp)
                return;
            m_bDid = true;
            unit.IsFinished = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Only a repair that reached full health calls DoLoveJob.
            if (m_bDid)
                Job.DoLoveJob();
        }

        public override string GetDesc()
        {
            return string.Format("修理:{0}", building != null ? building.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "fixbuilding";
        }
    }
}
