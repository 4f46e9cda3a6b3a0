/*
 * Haul job for a countable item. An npc qualifies when the owner is AtG with free units left, when
 * an untargeted job's creation time has passed, and when the npc can path to the item. The
 * destination is either the saved TargetID or a storage space found near the item, and it is
 * placed in WorkParam1 for the worker. Counts and the lock come from CommandMulCount, which this
 * class extends with AddCount and ChangeDid.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandCarry : CommandMulCount
    {
        [JsonProperty]
        public int TargetID;

        [JsonProperty]
        public bool MaybeCarryOut;//当目标为空时,

        protected override bool CouldBeFind(Npc npc)
		{ 
            if (!OwnerThing.AtG || FreeCount <= 0)
            {
                return false;
            }

            // For an untargeted job, a CreateTime later than the world clock keeps the job hidden
            // until that time arrives.
            if(TargetID == 0 && World.Instance.TolSecond - CreateTime < 0)
			{
                return false;
			}

            if (npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.OnPos,false) == 0)
            {
                return false;
            }
            Thing t = null;
            // With no target, a storage space with room for NeedCount is searched. If none is
            // found and MaybeCarryOut is false, the job is rejected; otherwise it continues with t
            // null.
            if (TargetID == 0)
            {
                // 查找仓库
                t = AreaMgr.Instance.FindStorageSpace(OwnerThing.Key, "Storage", npc, 9999, NeedCount, OwnerThing as ItemThing);

                if (t == null && !MaybeCarryOut)
                {
                    return false;
                }
            }
            else
            {
                
                // A target that no longer resolves skips both checks, so the job stays findable.
                Thing target = ThingMgr.Instance.FindThingByID(TargetID);
                if (target != null)
                {
                    // Building targets need a walkable touching grid; Space targets need an
                    // on-position path.
                    if (target.ThingType == g_emThingType.Building && (target as BuildingThing).GetWalkAbleTouchGrid(npc.Key, false) <= 0)
                    {
                        return false;
                    }

                    if (target.ThingType == g_emThingType.Space && npc.world.map.CheckPath(npc, target.Key, g_emPathEndMode.OnPos, false) == 0)
                    {
                        return false;
                    }
                }
            }

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            
            // A found storage space takes priority; otherwise the target is looked up again by its
            // id.
            WorkParam1 = t == null? ThingMgr.Instance.FindThingByID(TargetID) : t;
            return true;
        }

        public void AddCount(int count)
        {
            TotalCount += count;
            m_cLock.ChangeTotalCount(TotalCount);
        }
        /// <summary>
        /// Adjusts DidCount only; unlike AddCount, it leaves TotalCount and the lock untouched.
        /// </summary>
        public void ChangeDid(int add)
        {
            DidCount += add;
        }

        /// <summary>
        /// objs[0] goes to the base. objs[1] is the target thing and objs[2] the MaybeCarryOut
        /// flag; both are optional.
        /// </summary>
        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
            if (objs.Length > 1)
            {
                TargetID = (objs[1] as Thing).ID;
            }
            if(objs.Length >  2)
			{
                MaybeCarryOut = (bool)objs[2];
			}
        }

    }
}
