/*
 * Sows a plant definition on a space. The work time comes from SowWork, work efficiency and
 * PlantWorkSpeed, and is checked against keeptime. Once the toil is done, leaving creates the
 * plant thing at the space's key in the current world's map and grants farming experience. The
 * space is saved as its ID in nP1, and the plant definition is JSON-serialized.
 */
using Newtonsoft.Json;

namespace ObnoVo {

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilPlant : ToilBase
    {
        /// <summary>
        /// Not serialized; looked up by ID after loading.
        /// </summary>
        SpaceThing space;

        [JsonProperty]
        ThingDef plantdef;

        public ToilPlant() { }

        public ToilPlant(SpaceThing st, ThingDef plant)
        {
            space = st;
            plantdef = plant;


        }

        protected override void OnGetSaveData(SaveLoad.SL_Toil data)
        {
            if (space != null) {
                data.nP1 = space.ID;
            }
        }

        protected override void OnAfterLoad(SaveLoad.SL_Toil data)
        {
            space = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as SpaceThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(space.ViewPos);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Recomputed each step, so a change in efficiency moves the finish point. Example:
            // SowWork 10, efficiency 1 and speed 2 give 5 seconds, and progress at 2 seconds is
            // 0.4.
            float workTime = plantdef.Plant.SowWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("PlantWorkSpeed"));
            SetProgress( unit.keeptime / workTime);
            if (unit.keeptime >= workTime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // The plant is created only on success; leaving early sows nothing.
            if (m_bDid)
            {
                PlantThing op = ThingMgr.Instance.AddPlantThing(space.Key, plantdef.Name, WorldMgr.Instance.curWorld.map);
                // Experience is based on SowWork, not on the time actually spent.
                int workValue = plantdef.Plant.SowWork;
                float ec = 1;
                ec = npc.GetProperty("WorkKindEXPContent_Sow");

                npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Farming, ec * workValue);

                Job.DoLoveJob();
            }
        }

        public override string GetDesc()
        {
            return string.Format("种植:{0}", plantdef.ThingName);
        }

        public override string GetToilKey() {
            return "plant";
        }

        protected override void OnNpcStoryTrigger() {
            NpcMgr.Instance.TriggerNpcStory("Plant", npc, null, plantdef.ThingName);
        }

        public override string ToilAnimation {
            get {
                // Returns "wakeng" when the npc holds a sickle and "gain" otherwise.
                if (npc.Equip.FindTool("Item_SysSickle") != null) {
                    return "wakeng";
                }
                return "gain";
            }
        }

    }
}
