/*
 * Command that draws from either a ground spot or a thing, chosen by def.Param. Param 0 or 6
 * targets a grid key with an optional building, and any other Param of 1 or more targets a Thing
 * directly. OnInit records the target, locks it, and flags it if it is an Npc. OnFinished releases
 * that lock and flag and also unlocks the thing whose ID is held in WorkParam2. OnAfterLoad
 * rebuilds the target from thingId, and CouldBeFind applies either the building check or the path
 * check to match the mode.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 吸取灵力
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandAbsorbLing : CommandCanSeeBase
    {
        [JsonProperty]
        public int targetkey;

        [JsonProperty]
        public int thingId;

        [JsonProperty]
        public int age;

        public Thing target;

        public CommandAbsorbLing()
        {
        }

        /// <summary>
        /// The icon always uses the stored grid key, even when a target thing is set.
        /// </summary>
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
                if (target != null)
                {
                    return target.Key;
                }
                // Falls back to targetkey when no target was given or none was found by ID after
                // loading.
                return this.targetkey;
            } 
        }

        public override void OnAfterLoad()
        {
            if (this.thingId > 0)
            {
                this.target = ThingMgr.Instance.FindThingByID(this.thingId);
            }
        }

        protected override void OnSee(Npc npc)
        {
            PracticeMgr.Instance.AddMagicLookMood((string)WorkParam3, target as Npc, npc, Caster);
        }

        protected override void OnInit(params object[] objs)
        {
            //地点类型！从地面吸
            if (def.Param == 0 || def.Param == 6)
            {
                // Ground mode: objs[0] is the grid key. When objs[1] is present and not null, it
                // is taken as a BuildingThing and its ID is kept for saving.
                this.targetkey = (int)objs[0];
                if (objs.Length > 1 && objs[1] != null)
                {
                    this.target = objs[1] as BuildingThing;
                    this.thingId = this.target.ID;
                }
                if (def.Param == 6)
                {
                    // Param 6 also needs a third argument, read as an int age.
                    age = (int)objs[2];
                }
            }
            else if (def.Param >= 1)
            {
                // Thing mode: objs[0] is the target Thing itself, and its ID is saved so
                // OnAfterLoad can restore it.
                this.target = (Thing)objs[0];
                this.thingId = this.target.ID;
            }

            if (this.target != null)
            {
                target.Lock.Lock(this);
                if (target.ThingType == g_emThingType.Npc)
                {
                    (target as Npc).AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC);
                }
            }
        }

        protected override void OnFinished(bool did)
        {
            if (this.target != null)
            {
                target.Lock.UnLockAllByOwner(this);
                if (target.ThingType == g_emThingType.Npc)
                {
                    (target as Npc).SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC);
                }
            }
            // A positive WorkParam2 is treated as the ID of another thing, and any locks this
            // command holds on it are released too.
            if (WorkParam2 != null && (int)WorkParam2 > 0)
            {
                var vTarget = ThingMgr.Instance.FindThingByID((int)WorkParam2);
                if (vTarget != null)
                {
                    vTarget.Lock.UnLockAllByOwner(this);
                }
            }
        }


        protected override bool CouldBeFind(Npc npc)
        {
            if (base.CouldBeFind(npc) == false)
            {
                return false;
            }
            if (def.Param == 0 || def.Param == 6)
            {
                //分配地点
                if (this.thingId != 0)
                {
                    // A building that is gone or invalid clears thingId, so this check and later
                    // ones skip the building and the command stays findable without it.
                    var building = ThingMgr.Instance.FindThingByID(this.thingId) as BuildingThing;
                    if (building == null || building.IsValid == false)
                    {
                        this.thingId = 0;
                    }
                    else
                    {
                        // An npc already inside the building passes with no space check. Others
                        // need CheckWorkSpace above zero; for example, 0 rejects them.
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
            }
            else
            {
                if (target == null)
                {
                    return false;
                }
                // A target Npc flagged BrokenNeck is refused. A non-Npc target only needs a
                // reachable touching spot.
                if (target.ThingType == g_emThingType.Npc && (target as Npc).HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
                {
                    return false;
                }
                var vKey = npc.map.CheckPath(npc, target.Key, g_emPathEndMode.Touch);
                if (vKey <= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
