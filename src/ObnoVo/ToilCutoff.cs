/*
 * Cuts down or removes a plant. Step waits until unit.keeptime reaches a work time taken from the
 * plant's harvest data and the NPC's speed. On a completed, still-valid plant, leaving drops its
 * yield and then removes it or calls CutRemove. Only the remove flag is JSON-serialized, and the
 * plant is kept by ID. Without an axe the NPC plays a different clip and gains a NoTool mood on
 * entry.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 砍伐植物（留下树桩），remove为移除整个植物
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilCutoff : ToilBase
    {
        PlantThing plant;
        [JsonProperty]
        bool remove;

        public ToilCutoff()
        {
        }

        public ToilCutoff(PlantThing p, bool remove)
        {
            plant = p;
            this.remove = remove;
        }

        public override string ToilAnimation
        {
            get
            {
                if (npc.Equip.FindTool("Item_SysAxe") != null)
                    return "firewood";
                return "kswork";
            }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (plant != null)
                data.nP1 = plant.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            plant = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as PlantThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (plant == null || !plant.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            npc.view.Face2Pos(plant.ViewPos);
            if (npc.Equip.FindTool("Item_SysAxe") == null)
                npc.AddMood("NoTool", "砍伐");
        }

        /// <summary>
        /// Returns the required seconds. Base work is 1; for a plant with Harvest data that is not
        /// HarvestedDie, it is DropWork scaled by GrowProgress percent, floored at 1. That work is
        /// divided by efficiency times PlantWorkSpeed. For example, DropWork 10, GrowProgress 50,
        /// efficiency 1 and speed 2 give max(1, 5) / 2 = 2.5 seconds.
        /// </summary>
        float WorkTime()
        {
            float work = 1;
            if (plant.def.Harvest != null && plant.PlantState != g_emPlantState.HarvestedDie)
                work = Mathf.Max(1, plant.def.Harvest.DropWork * plant.GrowProgress / 100f);
            return work / (npc.GetWorkEfficiency(Job) * npc.GetProperty("PlantWorkSpeed"));
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (plant == null || !plant.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Recomputed every step, so changes in efficiency or growth during the toil move the
            // finish time.
            float time = WorkTime();
            SetProgress(unit.keeptime / time);
            if (unit.keeptime < time)
                return;
            m_bDid = true;
            unit.IsFinished = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Nothing drops and nothing is removed unless the timer completed and the plant is
            // still valid.
            if (!m_bDid || plant == null || !plant.IsValid)
                return;
            // A plant in HarvestedDie yields nothing. Yield is PlantHarvestYieldEfficiency times
            // (1 + DropAddp); for example, 1.0 and 0.2 give 1.2.
            if (plant.PlantState != g_emPlantState.HarvestedDie)
                plant.DoDrop(npc, true, npc.GetProperty("PlantHarvestYieldEfficiency") * (1f + GameEventMgr.Instance.GetCurDriver().DropAddp));
            // remove deletes the plant from ThingMgr; otherwise CutRemove is called and the plant
            // stays in the world.
            if (remove)
                ThingMgr.Instance.RemoveThing(plant);
            else
                plant.CutRemove();
            Job.DoLoveJob();
        }

        public override string GetDesc()
        {
            return string.Format(remove ? "移除:{0}" : "砍伐:{0}", plant != null ? plant.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "cutoff";
        }
    }
}
