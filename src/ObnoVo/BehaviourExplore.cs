/*
 * Builds exploration work from the nearest "Explore" command. It starts a coroutine that looks for
 * a reachable target near the command's cell and stores it in the command's WorkParam0. Before
 * exploring, the NPC restocks. If its bag holds no directly edible food it fetches some;
 * otherwise, if it holds no matching water item, it fetches water from a building, a loose item or
 * a water terrain cell. Each supply job is a "JobObtainThing" whose parameters are a source kind
 * (0 item, 1 building, 2 terrain cell), the source, and the amount. The NPC gets the plain
 * exploration job only when no supply job is made.
 */
using System;
using System.Collections;

using System.Collections.Generic;

namespace ObnoVo
{
    public class BehaviourExplore : BehaviourBase
    {
        public BehaviourExplore(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        /// <summary>
        /// Coroutine that scans offsets around the command's cell, in the order given by
        /// baseAround50, up to a 31 by 31 square.
        /// </summary>
        static IEnumerable FindPath(Command CMD, Npc npc)
        {
            var r = 15;
            //在未知区域范围内找一个与目标最近的点
            var okey = CMD.GridKey;
            List<int> path = null;
            int tkey = 0, dis = int.MaxValue;
            var va = GridMgr.Inst.baseAround50;
            // With r = 15, at most (15*2+1)^2 = 961 offsets are scanned.
            int tol = ((r * 2 + 1) * (r * 2 + 1));
            var P = GridMgr.Inst.Key2P(okey);
            for (int i = 0; i < va.Count && i < tol; i++)
            {

                int nodeX = P[0] + va[i][0];
                int nodeY = P[1] + va[i][1];
                int node = GridMgr.Inst.P2Key(nodeX, nodeY);
                // Offsets that fall off the grid give -1 and are skipped.
                if (node == -1)
                {
                    continue;
                }
                if (npc.map.CheckGridWalkAble(node)
                    && npc.map.CheckPath(npc.Key, node, g_emPathEndMode.OnPos) > 0)
                {
                    // Runs a path search whose callback passes cells in darkness. The coroutine
                    // then waits one fixed-update tick before going on.
                    path = npc.map.PathFind(npc.Key, node, false, false, (x, y) => npc.map.IsInDark(GridMgr.Inst.P2Key(x, y)), false, true);
                    
                    yield return new KWaitForFixedUpdate(1);
                }

                if (path == null || path.Count == 0)
                {
                    continue;
                }
                // The last cell of the found path is taken as the candidate target.
                var ttkey = path[path.Count - 1];
                if (ttkey >= 0)
                {
                    var drr = GridMgr.Inst.sqrDistance(okey, tkey);
                    if (drr < dis)
                    {
                        tkey = ttkey;
                        dis = drr;
                    }
                }
                // The scan stops at the first offset that yields a non-empty path.
                break;
            }
            // Stays 0 when no candidate was kept.
            CMD.WorkParam0 = tkey;
                yield break;
        }
        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommand("Explore", npc.Key, seachr, npc);
            if (c == null)
            {
                return jb;
            }


            // The coroutine is started and Check does not wait for it, so the job below is built
            // before WorkParam0 is known to be set.
            KCoroutine.StartCoroutine(FindPath(c, npc));
                ItemThing v = null;
                int num = 0;
            Func<ItemThing,bool> cond = (t) =>
            {
                return t.def.Item.Food != null &&t.def.Item.Food.EatDirectable > 0;
            };
            var num2 = npc.Bag.GetItemCountByTag("Food", 0, 9999, cond);
            // The needed amount is 1 minus what the bag holds. An empty bag gives 1; any matching
            // food gives 0 or less and skips the fetch.
            num = 1 - num2;
                if (num > 0)
                {

                // Searches the map for food items that meet the same direct-eat condition.
                v = npc.map.Things.FindItem(npc, 9999, null, 0, true, "Food", 0, 9999, cond);
                    if (v != null)
                    {
                        jb = JobMgr.Instance.CreateJob("JobObtainThing", c, new object[]
                        {
                            false,
                            0,
                            v,
                            num
                        });
                        return jb;
                    }
                }
            var num3 = npc.Bag.GetItemCountByTag("Water", 0, 9999, cond);
            // The same rule, applied to the bag's count of water-tagged items.
            num = 1 - num3;
                if (num > 0)
                {

                // Looks for buildings tagged "Water" within 100. A water tank counts only if its
                // bag holds Item_Water.
                BuildingThing buildingThing = npc.map.Things.FindBuilding(npc, 100, "Water", 0, true, true, 0, 9999, bd =>
                {
                    if (bd.def.Name == "WaterTank")
                    {
                        var aa = bd.Bag.GetItemCount("Item_Water");
                        if (aa == 0)
                        {
                            return false;
                        }
                    }
                    return true;
                });
                ItemThing itemThing = null;
                    if (buildingThing == null)
                    {
                        // Loose water items are searched only when no building was found.
                        itemThing = npc.map.Things.FindItem(npc, 9999, null, 0, false, "Water", 0, 9999, cond);
                    }
                    int nKey = 0;
                    if (itemThing == null)
                    {
                        // Looks for a water terrain cell outside darkness, only when no loose item
                        // was found.
                        nKey = npc.map.Terrain.FindTerrain(npc.Key, (t, node) =>
                        {
                            return t.IsWater && !World.Instance.map.IsInDark(node);
                        });
                    }
                    // Each later match below replaces the job built before it, so the last
                    // condition that holds decides the source.
                    if (buildingThing != null)
                    {
                        jb = JobMgr.Instance.CreateJob("JobObtainThing", c, new object[]
                        {
                            false,
                            1,
                            buildingThing,
                            num
                        });
                    }
                    if (nKey >= 0)
                    {
                        jb = JobMgr.Instance.CreateJob("JobObtainThing", c, new object[]
                        {
                            false,
                            2,
                            nKey,
                            num
                        });
                    }
                    if (itemThing != null)
                    {
                        jb = JobMgr.Instance.CreateJob("JobObtainThing", c, new object[]
                        {
                            false,
                            0,
                            itemThing,
                            num
                        });
                    }
                    if (jb != null)
                    {
                        return jb;
                    }
                }


            // Reached when no supply job was made.
            jb = JobMgr.Instance.CreateJob("JobExplore", c);

            return jb;
        }
    }
}
