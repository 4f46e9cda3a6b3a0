/*
 * Gathers the items a bag request asks for and brings them to the request's owner. OnInit stores
 * the request and sizes a count lock to its remaining count. CouldBeFind checks that an npc can
 * reach the owner, then finds a matching item by name, by labels, or as water from a tank or water
 * terrain, and leaves its choices in the WorkParam slots for the worker. The request object is not
 * serialized: only its owner id and request id are saved through getdataID, and OnAfterLoad
 * rebuilds the reference from them. Lock and UnLock pass straight to the count lock created in
 * OnInit.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandBagBegItem : CommandCarry
    {
        /// <summary>
        /// Backing field, normally written through the getdata property so that getdataID stays in
        /// step. OnAfterLoad writes it directly because the ids are already loaded.
        /// </summary>
        ThingsBag.GetingData _getdata;
        /// <summary>
        /// Setting this also rewrites getdataID as {OwnerID, ID}. For example, request 7 owned by
        /// thing 42 gives {42, 7}. Setting null clears the ids.
        /// </summary>
        public ThingsBag.GetingData getdata
        {
            get { return _getdata; }
            set
            {
                _getdata = value;
                if (value == null)
                {
                    getdataID = null;
                }
                else
                {
                    getdataID = new int[] { value.OwnerID, value.ID };
                }

            }
        }


        [JsonProperty]
        public ThingsBag.emBegType BegType;


        [JsonProperty]
        public g_emBehaviourWorkKind Workkind;

        /// <summary>
        /// Saved pair: index 0 is the owner thing id and index 1 is the request id, both read back
        /// in OnAfterLoad.
        /// </summary>
        [JsonProperty]
        public int[] getdataID;



        /// <summary>
        /// Rebuilds the request from the saved ids. If the owner thing no longer resolves, its id
        /// is logged, the command is finished and _getdata stays unset.
        /// </summary>
        public override void OnAfterLoad()
        {
            Thing t = ThingMgr.Instance.FindThingByID(getdataID[0]);
            if (t == null) { KLog.Err(getdataID[0].ToString()); FinishCommand(true,true); return;  }
            _getdata  = t.Bag.GetGetingData(getdataID[1]);
        }


        /// <summary>
        /// objs[0] is the request and must not be null, since rcount is read from it below. objs[1]
        /// (beg type) and objs[2] (work kind) are optional and keep their defaults when absent.
        /// </summary>
        protected override void OnInit(params object[] objs)
        {
            getdata = objs[0] as ThingsBag.GetingData;

            if (objs.Length >= 2)
            {
                BegType = (ThingsBag.emBegType)objs[1];
            }
            if (objs.Length >= 3)
            {
                Workkind = (g_emBehaviourWorkKind)objs[2];
            }

            // The target is the owner itself, and the lock capacity starts at the request's
            // remaining count rcount.
            TargetID = OwnerThing.ID;
            TotalCount = getdata.rcount;
            m_cLock = new LockTool(TotalCount, this);
        }

        protected override bool CouldBeFind(Npc npc)
        {
            // An npc is rejected early when no units are free or the owner is invalid.
            // Reachability is tested next, and only then does the costlier item search run.
            if (FreeCount == 0 || !OwnerThing.IsValid) return false;

            if(OwnerThing.ThingType == g_emThingType.Building)
            {
                // A building is reached through a walkable grid touching it. The flag is true only
                // when the building's collider is NoPass.
                if (((BuildingThing)OwnerThing).GetWalkAbleTouchGrid(npc.Key,OwnerThing.def.ColliderKind == g_emColliderKind.NoPass? true:false)== 0)
                {
                    return false;
                }
            }
            else
            {
                // For non-building owners, only a negative CheckPath result rejects the npc here.
                if (npc.map.CheckPath(npc, OwnerThing.Key,g_emPathEndMode.OnPos,false) < 0) return false;
            }

            ItemThing item=null;
            bool searchedByName = false;
            if (!string.IsNullOrEmpty(getdata.name))
            {
                // The name search runs when the request has no labels, its command is OnlyWorkOn,
                // or its lock holds fewer than rcount. Otherwise the label search below runs even
                // though a name is set.
                if(getdata.lables == null || getdata.cmd.OnlyWorkOn || getdata.locktool.LockCount < getdata.rcount)
                {
                    // 特殊物品的查找
                    if (getdata.name == "Item_Water")
                    {
                        // FindWater returns a building or a terrain key, never both, because
                        // terrainkey stays -1 once a building is found. So WorkParam0 ends as 2
                        // with the building, or 1 with the terrain key.
                        if (FindWater(npc, out BuildingThing bd,out int terrainkey, getdata.count))
                        {
                            if (bd != null)
                            {
                                WorkParam1 = bd;
                                WorkParam0 = 2;
                            }
                            if(terrainkey > 0)
                            {
                                WorkParam1 = terrainkey;
                                WorkParam0 = 1;
                            }

                            return true;
                        }
                    }

                    item = npc.map.Things.FindItem(npc, 9999, getdata.name, OwnerThing.Key, true,getdata.tag, getdata.tagmin, getdata.tagmax);
                    searchedByName = true;
                }
            }

            if(!searchedByName)
            {
                // Label search asking for getdata.count. The cached real item is cleared so it can
                // be bound again below when the request has no name.
                item = npc.map.Things.FindItemByLables(npc, 9999, getdata.lables, OwnerThing.Key, true, getdata.restricts, getdata.tag, getdata.tagmin, getdata.tagmax, need: getdata.count);
                getdata.ClearRealItem();
            }
            //获得到的物品引用不为空,但是物品可能在其它人shizhong
            if (item == null || item.FreeCount == 0) return false;

            // count starts as the requested amount and may be converted below.
            int count = getdata.count;

            // 如果物品没有命名，那么需要根据lables找到具体的物品



            if (string.IsNullOrEmpty(getdata.name))
            {
                // For unnamed requests, the amount is converted through the found item's material
                // cost, and the request is bound to that item's def.
                count = item.def.Item.BeMaterial.GetCostCount(count);
                getdata.SetRealItem(item.def, this);
            }

            // 如果找到的物品数量
            if (item.FreeCount < count)
            {
                // 如果数量不够，寻找其它的同种物品,这个物品理论上可以跟目标位置的burhan
                var lst = npc.map.Things.FindItems(npc, 5, count - item.FreeCount, item.def.Name, item.Key, getdata.tag,
                    getdata.tagmin,getdata.tagmax, t => t != item);
                // When the found stack has fewer free units than needed, other stacks of the same
                // def (excluding the found one) are searched for the shortfall. For example, count
                // 10 with FreeCount 6 asks for 4 more. Their ids go in WorkParam3, which stays
                // null when none are found.
                List<int> lstids=null;
                // 这些列表中的物品是不能跟上一个物品进行堆叠的
                if (lst != null && lst.Count > 0)
                {
                    lstids = new List<int>();
                    foreach (var t in lst)
                    {
                        lstids.Add(t.ID);
                    }
            
                }
                WorkParam3 = lstids;
            }

            // 如果计算出来的物品数量发生了变化
            if (count != getdata.count)
            {
                // When the cost conversion changed the amount, TotalCount and the lock capacity
                // follow it. The comparison is against the request count, not the previous
                // TotalCount.
                TotalCount = count;
                m_cLock.ChangeTotalCount(TotalCount);
            }

            // For the worker, WorkParam1 is the owner and WorkParam2 the found item. OnFinished
            // clears WorkParam2.
            WorkParam1 = OwnerThing;
            WorkParam2 = item;
            return true;
        }

        /// <summary>
        /// Tries first a building with the Water tag near GridKey, then the nearest water terrain
        /// that is not in darkness. Returns false only when neither is found; terrainkey is -1
        /// unless terrain was chosen.
        /// </summary>
        bool FindWater(Npc npc, out BuildingThing building,out int terrainkey, int need = 0)
        {
            terrainkey = -1;

            building = npc.map.Things.FindBuilding(npc, 9999, "Water", GridKey, true, true, 0, 9999, (bd) =>
            {
                // WorkTank状态是不存储数据的，不在考虑范围之内
                // 容量需要大于多少
                if (bd.def.Name == "WaterTank")
                {
                    int temp = bd.Bag.GetItemCount("Item_Water",null,0,9999);
                    // A WaterTank qualifies only when it holds at least need units of Item_Water.
                    // With need 0, an empty tank is still rejected by the zero test. Other water
                    // buildings always pass.
                    if (temp == 0 || temp < need)
                        return false;
                }

                return true;
            });
            if (building != null) return true;

            terrainkey = npc.map.Terrain.FindTerrain(npc.Key, (t, node) =>
            {
                return t.IsWater && !World.Instance.map.IsInDark(node);
            }, g_emPathEndMode.OnPos, 0, 0, GridKey);

            if(terrainkey > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grows TotalCount by count (a negative value shrinks it) and resizes the lock to match,
        /// so the lock's capacity tracks the total.
        /// </summary>
        public void AddCount(int count)
        {
            TotalCount += count;
            m_cLock.ChangeTotalCount(TotalCount);
        }

        public override void Lock(Thing t, int count = 1)
        {
            m_cLock.Lock(t, count);
        }

        public override void UnLock(Thing t, int count = 1)
        {
            m_cLock.UnLock(t, count);
        }

        /// <summary>
        /// Only the found item reference is dropped; the other WorkParam slots keep their values.
        /// </summary>
        protected override void OnFinished(bool did)
        {
            WorkParam2 = null;
        }
    }
}
