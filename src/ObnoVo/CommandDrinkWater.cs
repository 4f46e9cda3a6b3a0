/*
 * Drinking job for the owner npc, served by the owner itself or by another npc. It runs only at
 * water need level 2 or higher and tries sources in order, stopping at the first hit: water in the
 * searching npc's bag, a water building, a water item on the map, then water terrain. WorkParam1
 * holds the source and WorkParam2 its kind: 1 bag, 3 building, 0 map item, 2 terrain.
 */
namespace ObnoVo
{
    /// <summary>
    /// 喝水
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandDrinkWater : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            Npc npc1 = OwnerThing as Npc;

            if (npc1.IsCorpse || npc1.IsDeath) return false;

            int needlev = npc1.Needs.GetNeedLevel(g_emNeedType.Water);
            if (needlev < 2) return false;

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            // The owner serving itself must be able to act. Another npc serves only when the owner
            // cannot act or carries FLAG_TREATSLEEP.
            if (npc == OwnerThing && !npc1.CanDoAction) return false;
            if (npc != OwnerThing && npc1.CanDoAction && npc1.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_TREATSLEEP) == false) return
                    false;

            int type = 1;

            bool anydescribe = false;

            // At level 2, only items with food data and EatDirectable above 0 count. Above level
            // 2, this filter is dropped and anydescribe flips the flag passed to the searches.
            System.Func<ItemThing, bool> func = t =>
            {
                return t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0;
            };

            if (needlev > 2)
            {
                //如果是饥渴，那么允许生吃，不再差饥渴的ai
                anydescribe = true;
                func = null;
            }

            // WorkParam1 is cleared first because each later stage runs only while it is still
            // null. Above level 3, the tag minimum in the item searches drops from 0 to -9999.
            WorkParam1 = null;

            //体内食物
            ItemThing item = npc.Bag.FindItemByTag("Water", !anydescribe, needlev > 3 ? -9999 : 0, 9999,con:func);


            if (item != null)
            {
                type = 1;
                WorkParam1 = item;
            }

            //蓄水罐
            if (WorkParam1 == null)
            {
                // 水和水能源物的寻找情况相同
                BuildingThing b1 = npc.map.Things.FindBuilding(npc, 9999, "Water", 0, true,true,0,9999, bd=>
                {
                    // WorkTank状态是不存储数据的，不在考虑范围之内
                    if (bd.def.Name == "WaterTank")
                    {
                        // Empty water tanks are skipped; any other water building passes.
                        int temp = bd.Bag.GetItemCount("Item_Water", null, 0, 9999);
                        if (temp == 0)
                            return false;
                    }

                    return true;
                });
                if (b1 != null)
                {
                    type = 3;
                    WorkParam1 = b1;
                }
            }

            //体外
            if (WorkParam1 == null)
            {
                item = npc.map.Things.FindItem(npc, 9999, null, 0, !anydescribe, "Water",
                   needlev > 3 ? -9999 : 0, 9999, func, true);

                if (item != null)
                {
                    type = 0;
                    WorkParam1 = item;
                }
            }

            if (WorkParam1 == null)
            {
                int key = npc.map.Terrain.FindTerrain(npc.Key, (t, node) =>
                {
                    return t.IsWater && !World.Instance.map.IsInDark(node);
                }, g_emPathEndMode.OnPos, 0, 25, 0);
                // Terrain is the last resort; finding none rejects the npc.
                if (key <= 0)
                {
                    return false;
                }
                type = 2;
                WorkParam1 = key;
            }

            if (WorkParam1 != null)
            {
                WorkParam2 = type;
                return true;
            }

            return false;
        }
    }
}
