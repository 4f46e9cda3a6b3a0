/*
 * Burial job. The owner is the thing to bury, and a building is locked to this command in OnInit
 * and unlocked in OnFinished. Only BuildingID is saved; OnAfterLoad resolves it again. GridKey
 * reports the building's key when the building is known and the base key otherwise.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandBuryMe : Command
    {
        [JsonProperty]
        public int BuildingID;

        public BuildingThing Building;

        public override int GridKey
        {
            get
            {
                if (Building != null)
                {
                    return Building.Key;
                }
                return base.GridKey;
            }
        }
        protected override bool CouldBeFind(Npc npc)
        {
            bool b = base.CouldBeFind(npc);
            if(!b)
            {
                return false;
            }

            // The npc must have a touch path to the owner and then a walkable grid next to the
            // building. The building is handed to the worker in WorkParam.
            if(npc.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.Touch, false,true) == 0)
            {
                return false;
            }

            if (Building != null)
            {
                if (Building.GetWalkAbleTouchGrid(npc.Key, true) <= 0)
                {
                    return false;
                }

                WorkParam = Building;
                return true;
            }
            // Without a resolved building, no npc can take the job.
            return false;

        }

        protected override void OnFinished(bool did)
        {
            if (Building != null)
            {
                Building.Lock.UnLockAllByOwner(this);
            }
        }

        protected override void OnInit(params object[] objs)
        {
            // objs[0] must be a BuildingThing; the cast throws otherwise.
            Building = (BuildingThing)objs[0];
            BuildingID = Building.ID;
            Building.Lock.Lock(this);
        }

        public override void OnAfterLoad()
        {
            // If the id no longer resolves, Building becomes null, and CouldBeFind then always
            // returns false.
            Building = ThingMgr.Instance.FindThingByID(BuildingID) as BuildingThing;
        }
    }
}
