/*
 * Eating job for the owner npc. A Wisdom-race owner below need level 2 proceeds only if it is a
 * worker during the Eat planning period. Other races return right after the need check, skipping
 * the base check and the source search. Food is then taken from the searching npc's bag (type 1),
 * else from the map (type 0), else at level 4 from fertile terrain (type 2). The source goes in
 * WorkParam1 and the type in WorkParam2.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 进食
    /// </summary>
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandEatFood : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            // 已经死了，那么只能等着被处理处理
           
            Npc npc1 = OwnerThing as Npc;

            if (npc1.IsCorpse || npc1.IsDeath) return false;

            int needlev = npc1.Needs.GetNeedLevel(g_emNeedType.Food);

            //智慧种族的需求不是必须满足的
            if (npc1.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                // Wisdom owners at level 2 or above skip these conditions and go straight to the
                // search.
                if (needlev < 2)
                {
                    // 工人可以进行定时就餐的操作
                    if (npc1.Rank == g_emNpcRank.Worker)
                    {
                        // 吃饭的情况需要考虑自身的规划
                        if (SchoolMgr.Instance.GetTimePlanning() != g_emTimePlanning.Eat)
                            return false;

                        // 如果食物需求 过高，那么忽略定时
                        if (npc1.Needs.GetNeedValue(g_emNeedType.Food) > 70)
                            return false;

                    }
                    else
                        return false;
                }
            }
            else
            {
                // Non-Wisdom owners qualify at need level 3 or higher without setting any
                // WorkParam.
                return needlev >= 3;
            }

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            // The serving rule matches the drinking job: the owner must be able to act, or another
            // npc serves one that cannot act or carries FLAG_TREATSLEEP.
            if (npc == OwnerThing && !npc1.CanDoAction) return false;
            if (npc != OwnerThing && npc1.CanDoAction && npc1.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_TREATSLEEP) == false) return
                    false;

            int type = 1;

            bool anydescribe = false;

            System.Func<ItemThing, bool> func=t=>
            {
                return t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0;
            };

            // At level 3 or higher, the edible-directly filter is dropped; above level 3, the tag
            // minimum also drops to -9999.
            if(needlev > 2)
            {
                //如果是饥饿，那么允许生吃，不再差饥饿的ai
                anydescribe = true;
                func = null;
            }

            //自身携带的食物
            ItemThing item = npc.Bag.FindItemByTag("Food",!anydescribe,needlev > 3 ? -9999 : 0,9999, con: func);
            if (item == null)
            {
                item = npc.map.Things.FindItem(npc, 9999,null,0,!anydescribe, "Food",
                   needlev > 3 ? -9999 : 0, 9999, func, true);
                // type becomes 0 even when the map search also fails. That case is then handled by
                // the terrain branch or rejected.
                type = 0;
            }

            if (item == null)
            {
                // 地里长的
                if (needlev == 4)
                {
                    // Only at level 4 does a fertile terrain tile serve as food; at lower levels,
                    // no item means reject.
                    int key = npc.map.Terrain.FindTerrain(npc.Key, (t, node) =>
                    {
                        return t.Fertility > 0;
                    }, g_emPathEndMode.OnPos, 0, 0, 0);
                    if (key <= 0)
                    {
                        return false;
                    }
                    type = 2;
                    WorkParam1 = key;
                }
                else
                {
                    return false;
                }
            }

            // For types 0 and 1, the item goes in WorkParam1; for type 2, the terrain key was
            // already stored.
            if (type != 2) WorkParam1 = item;
            WorkParam2 = type;

            return true;
        }

    }
}
