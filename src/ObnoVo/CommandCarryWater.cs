/*
 * Water hauling job for the owner container. While units are free and the owner is valid, an npc
 * looks within 100 of GridKey for a water building whose def differs from the owner's. Failing
 * that, it looks for a water terrain tile that is not in darkness. WorkParam0 records the kind
 * found, 2 for a building and 1 for terrain, and WorkParam1 holds the building or the terrain key.
 * Lock and UnLock go to the count lock.
 */
namespace ObnoVo
{
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandCarryWater : CommandMulCount
    {
        protected override bool CouldBeFind(Npc npc)
        {
            if (FreeCount == 0 || !OwnerThing.IsValid)
            {
                return false;
            }


            int terrainkey = 0;

            // 蓄水池(和载体不能一个类型)
            BuildingThing bg = npc.map.Things.FindBuilding(npc, 100, "Water",
                GridKey, true, true, 0, 9999, b => {
                    return b.def != OwnerThing.def;
                });


            int ret = 0;

            if (bg != null)
            {
                ret = 2;
                WorkParam1 = bg;
            }
            else
            {
                // 水地形
                terrainkey = npc.map.Terrain.FindTerrain(npc.Key, (t, node) =>
                {
                    return t.IsWater && !World.Instance.map.IsInDark(node);
                }, g_emPathEndMode.OnPos, 0, 0, GridKey);

                // A terrain key of zero or below means nothing was found.
                if(terrainkey <= 0)
                {
                    return false;
                }

                ret = 1;
                WorkParam1 = terrainkey;
             
            }

            if (ret == 0)
            {
                
                return false;
            }

            WorkParam0 = ret;
            return true;
        }

        /// <summary>
        /// Grows TotalCount by count and resizes the lock to match.
        /// </summary>
        public void AddCount(int count)
        {
            TotalCount += count;
            m_cLock.ChangeTotalCount(TotalCount);
        }

        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
        }

        public override void Lock(Thing t, int count = 1)
        {
            m_cLock.Lock(t, count);
        }

        public override void UnLock(Thing t, int count = 1)
        {
            m_cLock.UnLock(t, count);
        }
    }
}
