/*
 * Repair job on the owner building. The building's id is saved and resolved again after load. An
 * npc qualifies when it has a walkable grid touching the building and the base rules pass. The job
 * becomes removable once the building is missing or its Hp has reached MaxHp.
 */
namespace ObnoVo
{
    /// <summary>
    /// 修理建筑
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandFixBuilding : Command
    {
        [Newtonsoft.Json.JsonProperty]
        private int BuildingID;

        private BuildingThing Building;

        protected override bool CouldBeFind(Npc npc)
        {
            if (Building.GetWalkAbleTouchGrid(npc.Key, false) == 0)
            {
                return false;
            }

            return base.CouldBeFind(npc);
        }

        public override void OnAfterLoad()
        {
            Building = ThingMgr.Instance.FindThingByID(BuildingID) as BuildingThing;
        }
        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
            // The owner must be a building, since its id is read on the next line.
            Building = OwnerThing as BuildingThing;
            BuildingID = Building.ID;
        }
        protected override bool CheckRemoveAble()
        {
            if(Building == null || Building.Hp >= Building.MaxHp)
            {
                return true;
            }
            return false;
        }
    }
}
