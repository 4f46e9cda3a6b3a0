/*
 * Command tied to a grid key and, optionally, a building. OnInit stores the key and, when a
 * building is passed, saves its ID and locks it; OnFinished finds the building by that ID and
 * releases the lock. CouldBeFind checks the building's work space, then checks that every item
 * cost of the npc's current neck stage can be found in its bag or on the map.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 洗髓易筋
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandBrokenNeck : Command
    {
        [JsonProperty]
        public int targetkey;

        [JsonProperty]
        public int buildingID;

        public CommandBrokenNeck()
        {
           
        }

        public override int IconGridKey
        {
            get
            {
                return this.targetkey;
            }
        }

        public override int GridKey 
        {
            get
            {
                return this.targetkey;
            }
        }

        protected override void OnInit(params object[] objs)
        {
            this.targetkey = (int)objs[0];
            // objs needs at least two entries. objs[1] may be null when no building is used, and
            // buildingID then stays 0.
            if (objs[1] != null)
            {
                var vBuilding = objs[1] as Thing;
                this.buildingID = vBuilding.ID;
                vBuilding.Lock.Lock(this);
            }
        }

        protected override void OnFinished(bool did)
        {
            // The lookup goes by ID rather than a held reference, because only buildingID is
            // saved, so this also works after loading.
            var vBuilding = ThingMgr.Instance.FindThingByID(this.buildingID);
            if (vBuilding != null)
            {
                vBuilding.Lock.UnLockAllByOwner(this);
            }
        }


        protected override bool CouldBeFind(Npc npc)
        {
            if (base.CouldBeFind(npc) == false)
            {
                return false;
            }
            if (this.buildingID != 0)
            {
                var building = ThingMgr.Instance.FindThingByID(this.buildingID) as BuildingThing;
                if (building == null || building.IsValid == false)
                {
                    // Clearing buildingID drops the workspace requirement for this check and every
                    // later one.
                    this.buildingID = 0;
                }
                else
                {
                    if (npc.InBuilding == building)
                    {
                        return true;
                    }
                    if (building.CheckWorkSpace() <= 0)
                    {
                        return false;
                    }
                }
            }

            //物品确认
            GongStageNeck vStage = npc.PropertyMgr.Practice.CurNeck;
            // Each cost passes if the bag holds at least one matching item or, failing that, the
            // map has one within range 9999. The first cost with neither fails the whole check,
            // and an empty cost list passes.
            foreach (var vCost in vStage.ItemCost)
            {
                int vAmount;
                if (npc.Bag.FindItem(vCost.name, 1, out vAmount, false, vCost.tag, vCost.minlevel, vCost.maxlevel) != null)
                {
                    continue;
                }
                var vItem = npc.map.Things.FindItem(npc, 9999, vCost.name, 0, true, vCost.tag, vCost.minlevel, vCost.maxlevel);
                if (vItem == null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
