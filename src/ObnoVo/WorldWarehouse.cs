/*
 * Keeps running totals of items by definition name and by label, each as a {count, need} pair,
 * plus building counts by name and by tag. ChangeItemCount, AddItemNeed and RemoveItemNeed adjust
 * the pairs, and the getters read them, giving 0 or null for unknown keys. Step batches the
 * changed item names into WarehouseItemChange events at most once every half second.
 * AddNewBuilding and RemoveBuilding keep the building counts, which are clamped at zero.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 门派库存：已发现的物品数量、需求、标签统计和建筑数量。读档时由实物重新登记，不存数据
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WorldWarehouse
    {
        /// <summary>
        /// A result row of GetLableCount: the item name, its current count, and in need the count
        /// the caller asked about.
        /// </summary>
        public class LableCountData
        {
            public string name;
            public int count;
            public int need;
        }

        public World World;

        //物品名 -> {数量, 需求}
        public Dictionary<string, int[]> m_mapItemsAtGround = new Dictionary<string, int[]>();
        //标签 -> {数量, 需求}
        public Dictionary<g_emItemLable, int[]> m_mapItemLables = new Dictionary<g_emItemLable, int[]>();
        /// <summary>
        /// Building counts by definition name, never below zero.
        /// </summary>
        public Dictionary<string, int> m_mapBuildings = new Dictionary<string, int>();
        /// <summary>
        /// Building counts per tag name; one building adds to every tag it has.
        /// </summary>
        public Dictionary<string, int> m_mapBuildingTags = new Dictionary<string, int>();

        //变化过的物品，Step时统一通知界面
        private HashSet<string> m_setChanged = new HashSet<string>();
        /// <summary>
        /// Seconds since the last notification batch; it keeps growing while nothing has changed.
        /// </summary>
        private float m_fCheckTime;

        public WorldWarehouse()
        {
        }

        public WorldWarehouse(World w)
        {
            World = w;
        }

        public int FoodCount
        {
            get { return GetItemLableCount(g_emItemLable.Food); }
        }

        public void Step(float dt)
        {
            m_fCheckTime += dt;
            // Waits at least 0.5 s between batches. Example: Steps of 0.2 s give 0.2, 0.4 and 0.6,
            // so the third Step reports. After a long idle period, the first change is reported at
            // the very next Step.
            if (m_fCheckTime < 0.5f || m_setChanged.Count == 0)
                return;
            m_fCheckTime = 0;
            // The set is copied and cleared before triggering, so handlers that change counts
            // again start a new batch rather than altering the set being iterated.
            var names = new List<string>(m_setChanged);
            m_setChanged.Clear();
            foreach (var n in names)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.WarehouseItemChange, null, n);
            }
        }

        /// <summary>
        /// Returns the pair for key, creating a zeroed {count, need} array only when create is
        /// true; otherwise an unknown key gives null.
        /// </summary>
        private int[] GetData<T>(Dictionary<T, int[]> map, T key, bool create)
        {
            int[] data;
            if (!map.TryGetValue(key, out data) && create)
            {
                data = new int[2];
                map[key] = data;
            }
            return data;
        }

        public void AddItem(ItemThing item)
        {
            ChangeItemCount(item, item.Count);
        }

        //notify：是否通知界面刷新
        public void ChangeItemCount(ItemThing item, int add, bool notify = true)
        {
            // Null items, items without a definition, and zero changes are ignored.
            if (item == null || item.def == null || add == 0)
                return;
            //没有记进库存的东西，拿走时也不用扣
            if (add < 0 && !item.Add2Warehouse)
                return;
            // The same amount goes to the name total and, for item definitions, to the label
            // total. Totals are not clamped, so they follow the plain sum of the changes.
            GetData(m_mapItemsAtGround, item.def.Name, true)[0] += add;
            if (item.def.Item != null)
            {
                GetData(m_mapItemLables, item.def.Item.Lable, true)[0] += add;
            }
            if (notify)
            {
                // The set holds each name once, so several changes within one batch give a single
                // event.
                m_setChanged.Add(item.def.Name);
            }
        }

        public void AddItemNeed(int count, string name, g_emItemLable lable = g_emItemLable.None)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Needs are tallied in slot 1. A name and a label can both be given, and both are
                // increased. Entries are created even for a negative count.
                GetData(m_mapItemsAtGround, name, true)[1] += count;
            }
            if (lable != g_emItemLable.None)
            {
                GetData(m_mapItemLables, lable, true)[1] += count;
            }
        }

        public void RemoveItemNeed(int count, string name, g_emItemLable lable = g_emItemLable.None)
        {
            // Adds the negated count, so AddItemNeed(3, name) followed by RemoveItemNeed(3, name)
            // leaves need at 0 with the entry kept.
            AddItemNeed(-count, name, lable);
        }

        public int GetItemCount(string name)
        {
            // Null, empty and unknown names give 0 without creating an entry.
            int[] data = string.IsNullOrEmpty(name) ? null : GetData(m_mapItemsAtGround, name, false);
            return data != null ? data[0] : 0;
        }

        public int[] GetItemData(string name)
        {
            // Returns the live array, so writes through it change the warehouse; an unknown name
            // gives null.
            return GetData(m_mapItemsAtGround, name, false);
        }

        public int GetItemLableCount(g_emItemLable lable)
        {
            int[] data = GetData(m_mapItemLables, lable, false);
            return data != null ? data[0] : 0;
        }

        public int[] GetItemLableData(g_emItemLable lable)
        {
            // The same live-array rule as GetItemData, keyed by label.
            return GetData(m_mapItemLables, lable, false);
        }

        public bool CheckLableCount(List<g_emItemLable> lables, int count)
        {
            if (lables == null)
                return false;
            // True when any single item name with one of the labels has at least count; counts are
            // not summed. With 3 of A, 4 of B and count 5, it returns false.
            foreach (var d in GetLableCount(lables, count))
            {
                if (d.count >= count)
                    return true;
            }
            return false;
        }

        //每种有这些标签的物品的数量
        public List<LableCountData> GetLableCount(List<g_emItemLable> lables, int count)
        {
            List<LableCountData> ret = new List<LableCountData>();
            if (lables == null)
                return ret;
            foreach (var kv in m_mapItemsAtGround)
            {
                // Only names with a positive count are listed, and the count argument is copied
                // into need unchanged.
                if (kv.Value[0] <= 0)
                    continue;
                ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, kv.Key);
                if (def.Item != null && lables.Contains(def.Item.Lable))
                {
                    ret.Add(new LableCountData() { name = kv.Key, count = kv.Value[0], need = count });
                }
            }
            return ret;
        }

        //库存中可用来制作def的材料；checkcost为真时只要数量够用的
        public List<ThingDef> FindMadeItemDefByThingDef(ThingDef def, bool checkcost = true)
        {
            // A building recipe takes precedence over an item recipe. With neither, or with no
            // stuff categories, the result is null rather than an empty list.
            ThingBeMadeData made = def.Building != null ? def.Building.BeMade : (def.Item != null ? def.Item.BeMade : null);
            if (made == null || made.StuffCategories == null)
                return null;
            List<ThingDef> ret = new List<ThingDef>();
            foreach (var kv in m_mapItemsAtGround)
            {
                if (kv.Value[0] <= 0)
                    continue;
                ThingDef stuff = ThingMgr.Instance.GetDef(g_emThingType.Item, kv.Key);
                // A stocked item qualifies when it can be a material and its label matches the
                // name of one of the categories.
                if (stuff.Item == null || stuff.Item.BeMaterial == null || !made.StuffCategories.Exists(s => s.name == stuff.Item.Lable))
                    continue;
                // With checkcost, the stock must reach the cost that BeMaterial.GetCostCount
                // derives from the recipe's CostStuffCount.
                if (checkcost && kv.Value[0] < stuff.Item.BeMaterial.GetCostCount(made.CostStuffCount))
                    continue;
                ret.Add(stuff);
            }
            return ret;
        }

        public void AddNewBuilding(ThingDef def)
        {
            ChangeBuilding(def, 1);
        }

        public void RemoveBuilding(ThingDef def)
        {
            ChangeBuilding(def, -1);
        }

        private void ChangeBuilding(ThingDef def, int add)
        {
            int n;
            // TryGetValue leaves n at 0 for an unknown name and Max clamps at zero, so removing a
            // building that was never counted stores 0.
            m_mapBuildings.TryGetValue(def.Name, out n);
            m_mapBuildings[def.Name] = System.Math.Max(0, n + add);
            if (def.Tags == null)
                return;
            // Every tag of the definition is adjusted by the same amount, with the same clamp.
            foreach (var tag in def.Tags)
            {
                m_mapBuildingTags.TryGetValue(tag.Name, out n);
                m_mapBuildingTags[tag.Name] = System.Math.Max(0, n + add);
            }
        }

        public int GetBuildingCount(string name)
        {
            int n;
            m_mapBuildings.TryGetValue(name, out n);
            return n;
        }

        public int GetBuildingCountByTag(string tag)
        {
            int n;
            m_mapBuildingTags.TryGetValue(tag, out n);
            return n;
        }

        public string GetGroundDEBUG()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in m_mapItemsAtGround)
            {
                // One line per item name, in the form name:count/need.
                sb.AppendFormat("{0}:{1}/{2}\n", kv.Key, kv.Value[0], kv.Value[1]);
            }
            return sb.ToString();
        }
    }
}
