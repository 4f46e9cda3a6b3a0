/*
 * Keeps indexes of the things placed on the map: per grid cell, per thing type, per item name and
 * tag, plus NPC lists and virtual buildings. AddThing and RemoveThing are the registration path.
 * They branch by kind (NPC, virtual building, ordinary thing), update area membership and beauty
 * for each cell an ordinary thing covers, and toggle its light, missile and fog obstacle flags.
 * The IsThingsDataAdd flag on each thing makes repeated registration or removal a no-op.
 * UpdateThingKey follows a thing that has changed cell. The query methods read these indexes and
 * filter candidates by validity, lock, distance, tags, fog and reachability; some return the first
 * match, others the best-scoring one. Init must run before any grid lookup, because it creates the
 * two grid managers.
 */
using System;
using System.Collections.Generic;
using ObnoVo.Fight;

namespace ObnoVo
{
    public class ThingsData
    {
        /// <summary>
        /// Each cell holds at most one thing per type. AddThing logs a process error before adding
        /// a second thing of the same type, and Dictionary.Add then throws on the duplicate key.
        /// NPCs and virtual buildings are never stored here.
        /// </summary>
        public GridManagerEx<Dictionary<int, Thing>> m_Things;      // key -> type -> thing
        /// <summary>
        /// Holds the same ordinary things as m_Things, as a plain list per cell. GetFreeGird treats
        /// a cell as free only when this list is null or empty.
        /// </summary>
        private GridManagerEx<List<Thing>> m_ThingsAtGrid;          // key -> list<Thing>
        private GridManagerEx<ItemThing> m_ItemsAtGrid;             // key -> UI Item :用于快速查找装卸位置的物品
        /// <summary>
        /// Every registered ordinary thing, grouped by type. FindItemByLables and FindBuilding scan
        /// these lists, and RandomKillSchool walks them.
        /// </summary>
        private Dictionary<g_emThingType, List<Thing>> m_TypeThings = new Dictionary<g_emThingType, List<Thing>>();
        /// <summary>
        /// Virtual buildings by cell key. They get no area, beauty or obstacle updates, and a
        /// cell's list is dropped once it becomes empty.
        /// </summary>
        private Dictionary<int, List<BuildingThing>> m_VirtualBuildings = new Dictionary<int, List<BuildingThing>>();
        /// <summary>
        /// Every registered NPC, corpses included. GetActiveNpcs and GetPlayerActiveNpcs filter
        /// this list.
        /// </summary>
        public List<Npc> m_lisNpcs = new List<Npc>();
        /// <summary>
        /// Item IDs by def name, filled by AddItem. Emptied lists stay in the dictionary.
        /// </summary>
        private Dictionary<string, List<int>> Name2Items = new Dictionary<string, List<int>>();
        /// <summary>
        /// Item IDs by tag key. An item carrying several tags is listed under each of them.
        /// </summary>
        private Dictionary<string, List<int>> TagsItems = new Dictionary<string, List<int>>();
        /// <summary>
        /// NPCs by their current cell key. UpdateThingKey moves entries between keys, and a key is
        /// dropped when its list empties.
        /// </summary>
        private Dictionary<int, List<Npc>> m_mapKey2Npcs = new Dictionary<int, List<Npc>>();
        /// <summary>
        /// Shared buffer that GetPlayerActiveNpcs clears and refills on every call.
        /// </summary>
        private List<Npc> playeractivenpc = new List<Npc>();

        /// <summary>
        /// ID of the last registered thing tagged "_StoneBox". Removing any such thing resets it to
        /// 0.
        /// </summary>
        public int StoneBoxID;

        private Map map { get { return World.Instance.map; } }

        /// <summary>
        /// Returns the shared playeractivenpc buffer rather than a new list, so the result changes
        /// on the next call. Copy it if you need to keep it.
        /// </summary>
        public List<Npc> GetPlayerActiveNpcs()
        {
            playeractivenpc.Clear();
            foreach (var npc in m_lisNpcs)
            {
                // Keeps only valid, non-corpse NPCs of the Wisdom race in the Player camp that are
                // not in a tomb, a puppet or a zombie.
                if ((npc.IsCorpse == false) && (npc.IsValid) && (npc.Race != null) && 
                    (npc.Race.RaceType == g_emNpcRaceType.Wisdom) && (npc.Camp == g_emFightCamp.Player) && (npc.InTomb == false) && (npc.IsPuppet == false) && (npc.IsZombie == false))
                {
                    playeractivenpc.Add(npc);
                }
            }
            return playeractivenpc;
        }
        /// <summary>
        /// Only grounded, valid things whose type falls between Item and Building in enum order are
        /// affected. For a thing that does not rot, each is removed with probability 0.4. Otherwise
        /// a second 0.4 roll damages it, giving 0.6 × 0.4 = 0.24. The remaining 0.36 is untouched.
        /// Items with a positive rot speed are always removed.
        /// </summary>
        public void RandomKillSchool()
        {
            List<Thing> things = new List<Thing>();
            foreach (var item in m_TypeThings)
            {
                // The range test depends on the declared order of g_emThingType. Types declared
                // outside Item..Building are skipped.
                if (item.Key < g_emThingType.Item || item.Key > g_emThingType.Building)
                {
                    continue;
                }
                if (item.Value != null)
                {
                    foreach (var thing in item.Value)
                    {
                        if (thing.IsValid && thing.AtG)
                        {
                            //0.4的概率摧毁
                            if (World.RandomRate(0.4f) || (thing.ThingType == g_emThingType.Item && thing.def.Item.Rot != null && thing.def.Item.Rot.RotSpeed > 0f))
                            {
                                things.Add(thing);
                            }
                            else if (World.RandomRate(0.4f))
                            {
                                //0.4的概率留下残留在地面
                                thing.ReduceDamage(thing.Hp * World.RandomRange(0.3f, 0.7f), null, g_emElementKind.None, g_emDamageSource.None);
                                if (thing.RoofStuff != null)
                                {
                                    thing.RoofStuff = null;
                                    thing.ShowRoof();
                                }
                            }
                        }
                    }
                }
            }
            // Dead NPCs lying on the ground are collected as well.
            foreach (var npc in m_lisNpcs)
            {
                if (npc.IsValid && npc.AtG && npc.IsDeath)
                {
                    things.Add(npc);
                }
            }
            // Removal happens in a separate loop because RemoveThing edits the m_TypeThings lists
            // that are being enumerated above. Removing inside that enumeration would invalidate
            // it. Player-owned NPC bodies are picked up instead of removed.
            foreach (var thing in things)
            {
                if (thing.ThingType == g_emThingType.Npc && thing.IsPlayerThing) { thing.PickUp(); }
                else 
                ThingMgr.Instance.RemoveThing(thing, true, false);
            }
        }
        /// <summary>
        /// Picks a random item ID listed under the tag and resolves it through ThingMgr. Returns
        /// null when the tag is unknown, its list is empty, or the ID no longer resolves to an
        /// ItemThing.
        /// </summary>
        public ItemThing RandomItemFromTag(string tag) 
        {
            List<int> item = null;
            if (TagsItems.TryGetValue(tag, out item) == false)
            {
                return null;
            }
            if (item == null || item.Count == 0)
            {
                return null;
            }
            int id = item[World.RandomRange(0, item.Count)];
            return ThingMgr.Instance.FindThingByID(id) as ItemThing;
        }
        /// <summary>
        /// Indexes the item's ID under its def name and under every tag key it has at this moment.
        /// Duplicates are not checked here; AddThing's IsThingsDataAdd guard prevents a second
        /// call.
        /// </summary>
        private void AddItem(Thing t)
        {
            List<int> item = null;
            if (Name2Items.TryGetValue(t.def.Name, out item) == false)
            {
                item = new List<int>();
                Name2Items.Add(t.def.Name, item);
            }
            item.Add(t.ID);

            if (t.TagData != null && t.TagData.m_mapTags.Count > 0)
            {
                foreach (var item2 in t.TagData.m_mapTags)
                {
                    List<int> item1 = null;
                    if (TagsItems.TryGetValue(item2.Key, out item1) == false)
                    {
                        item1 = new List<int>();
                        TagsItems.Add(item2.Key, item1);
                    }
                    item1.Add(t.ID);
                }
            }
        }
        /// <summary>
        /// Removes one occurrence of the ID from the name list and from each current tag's list.
        /// Only tags the item still carries are visited, so the tags should match those present
        /// when AddItem ran.
        /// </summary>
        private void RemoveItem(Thing t)
        {
            List<int> item = null;
            if (Name2Items.TryGetValue(t.def.Name, out item))
            {
                item.Remove(t.ID);
            }
            if (t.TagData != null && t.TagData.m_mapTags.Count > 0)
            {
                foreach (var item2 in t.TagData.m_mapTags)
                {
                    List<int> item1 = null;
                    if (TagsItems.TryGetValue(item2.Key, out item1))
                    {
                        item1.Remove(t.ID);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike GetPlayerActiveNpcs, builds a new list on each call.
        /// </summary>
        public List<Npc> GetActiveNpcs()//Npc列表,剔除其中的尸体和无效的Npc
        {
            List<Npc> npcs = new List<Npc>();
            foreach (var item in m_lisNpcs)
            {
                if (item.IsCorpse == false && item.IsValid)
                {
                    npcs.Add(item);
                }
            }
            return npcs;
        }
        /// <summary>
        /// Creates the cell indexes. A second call discards every cell entry, while the type, name,
        /// tag and NPC indexes keep their contents.
        /// </summary>
        public void Init(int x, int y)
        {
            m_Things = new GridManagerEx<Dictionary<int, Thing>>();
            m_ThingsAtGrid= new GridManagerEx<List<Thing>>();
        }
        /// <summary>
        /// 根据条件，随机挑选一个Npc
        /// </summary>
        /// <param name="Con"></param>
        /// <returns></returns>
        public Npc RandomNpc(Func<Npc, bool> Con = null)
        {
            var em = m_lisNpcs.GetEnumerator();
            int randomindex = World.RandomRange(1, m_lisNpcs.Count + 1);
            for (int i = 0; i < randomindex; i++)
                em.MoveNext();

            for (int i = 0; i < m_lisNpcs.Count; i++)
            {
                Npc cur = em.Current;
                if (Con == null || Con.Invoke(cur))
                    return cur;
                if (!em.MoveNext())
                {
                    em = m_lisNpcs.GetEnumerator();
                    em.MoveNext();
                }
            }
            return null;
        }
        //返回 = -1 以为\无\落脚点
        public int GetFreeGird(int key, int r, bool noself = false)
        {
            int rs = -1;
            GridMgr.Inst.DoAroundKey(key, r, (i, node) =>
            {
                if (noself && node == key)
                {
                    return true;
                }
                var things = GetThingsAtGrid(node);
                if (things == null || things.Count == 0)
                {
                    rs = node;
                    return false;
                }
                return true;
            });
            return rs;
        }
        //获取 位置key 摆放的 物品
        public ItemThing GetItemAtGrid(int key)
        {
            Dictionary<int, Thing> gridData = m_Things.GetGridData(key);
            if(gridData == null)
            {
                return null;
            }
            Thing item;
            if(gridData.TryGetValue((int)g_emThingType.Item, out item) == false)
            {
                return null;
            }

            return (ItemThing)item;
        }
        /// 获取虚拟建筑用于显示
        public List<BuildingThing> GetVirtualBuildings(int key)
        {
            m_VirtualBuildings.TryGetValue(key, out List<BuildingThing> list);
            return list;
        }
        //向系统登记添加物品
        public void AddThing(Thing t)
        {
            if (t.IsThingsDataAdd)
            {
                return;
            }
            t.IsThingsDataAdd = true;

            // NPCs get area entry, beauty and a cleared light obstacle at their own cell only.
            // They are not put into m_Things, m_ThingsAtGrid or m_TypeThings.
            if (t.ThingType == g_emThingType.Npc)
            {
                AreaMgr.Instance.ThingEnter(t.Key, t);
                map.AddBeauty(t.Key, t.Beauty);
                t.SetLightObstacle(false);
                m_lisNpcs.Add((Npc)t);
                AddNpc2Key(t as Npc);
                return;
            }

            // Virtual buildings are only listed for display and skip every other index.
            if (t.ThingType == g_emThingType.Building && ((BuildingThing)t).IsVirtualBuilding)
            {
                if (m_VirtualBuildings.TryGetValue(t.Key, out _) == false)
                {
                    m_VirtualBuildings[t.Key] = new List<BuildingThing>();
                }
                m_VirtualBuildings[t.Key].Add(t as BuildingThing);
                return;
            }

            if (t.ThingType == g_emThingType.Item)
            {
                AddItem(t);
            }

            // A thing occupies every cell its collider reports, or just its own key when there is
            // no collider or the collider reports none. A thing covering four cells therefore adds
            // its beauty four times and fills the type slot in each of those cells.
            List<int> keys=null;
            if (t.ColliderData != null)
                keys = t.ColliderData.GetObstacle(t.Key);
            else
                keys = new List<int>();
            if (keys.Count == 0)                            
                keys.Add(t.Key);
            for (int i = 0; i < keys.Count; i++)
            {
                int key = keys[i];
                AreaMgr.Instance.ThingEnter(key, t);
                map.AddBeauty(key, t.Beauty);

                var gridData = m_Things.GetGridData(key);
                if (gridData == null)
                    gridData = new Dictionary<int, Thing>();
                // The check logs before Add runs, so the duplicate-type message appears before
                // Dictionary.Add throws.
                GException.G_LogProcessError(gridData.ContainsKey((int)t.ThingType) == false, "Add Same TypeThing at:" + key + " named:" + t.ThingType);
                gridData.Add((int)t.ThingType, t);

                var gridThings = m_ThingsAtGrid.GetGridData(key);
                if (gridThings == null)
                    gridThings = new List<Thing>();
                gridThings.Add(t);

                // Written back after filling, so a newly created dictionary or list becomes the
                // stored cell entry.
                m_Things.SetGridData(key, gridData);
                m_ThingsAtGrid.SetGridData(key, gridThings);
            }

            // Obstacle flags are cleared only when the thing reports it is working once put down.
            // Glow plants keep their light obstacle state.
            if (t.CheckWorkingAfterPutdown())
            {
                if (t.ThingType != g_emThingType.Plant || ((PlantThing)t).GlowPlant == false)
                    t.SetLightObstacle(false);
                t.SetMissileObstacle(false);
            }
            t.SetFogObstacle(false);
            if (!m_TypeThings.ContainsKey(t.ThingType))
            {
                m_TypeThings[t.ThingType] = new List<Thing>();
            }

            m_TypeThings[t.ThingType].Add(t);

            // TagData is dereferenced here without a null check, unlike in AddItem.
            if (t.TagData.CheckTag("_StoneBox") > 0)
            {
                StoneBoxID = t.ID;
            }
        }

        /// <summary>
        /// Indexes under npc.Key as it is now, so call this after the key has been updated.
        /// </summary>
        private void AddNpc2Key(Npc npc)
        {
            List<Npc> gridData;
            if(m_mapKey2Npcs.TryGetValue(npc.Key, out gridData) == false)
            {
                gridData = new List<ObnoVo.Npc>();
                m_mapKey2Npcs[npc.Key] = gridData;
            }
            gridData.Add(npc);
        }

        /// <summary>
        /// Takes the key explicitly so that UpdateThingKey can remove the NPC from its old cell.
        /// </summary>
        private void RemoveNpc2Key(Npc npc, int key)
        {
            List<Npc> gridData;
            if (m_mapKey2Npcs.TryGetValue(key, out gridData) == true)
            {
                gridData.Remove(npc);
                if (gridData.Count == 0)
                {
                    m_mapKey2Npcs.Remove(key);
                }
            }
        }

        /// <summary>
        /// Returns the live index list, or null when no NPC is at the key.
        /// </summary>
        public List<Npc> GetNpcByKey(int key)
        {
            List<Npc> data = null;
            m_mapKey2Npcs.TryGetValue(key, out data);
            return data;
        }

        /// <summary>
        /// Linear search. Returns null when no NPC has that ID.
        /// </summary>
        public Npc GetNpcByID(int id)
        {
            return m_lisNpcs.Find((npc) => { return npc.ID == id; });
        }

        public Npc GetNpcByIndex(int index)
        {
            if(index < 0 || index >= m_lisNpcs.Count)
            {
                return null;
            }
            return m_lisNpcs[index];
        }

        /// <summary>
        /// Does not touch m_mapKey2Npcs or IsThingsDataAdd; RemoveThing handles both before calling
        /// this. A direct call leaves the NPC in the key index.
        /// </summary>
        public void RemoveNpc(Npc t)
        {
            AreaMgr.Instance.ThingLeave(t.Key, t);
            map.AddBeauty(t.Key, -t.Beauty);
            t.SetLightObstacle(true);
            t.SetFogObstacle(true);
            m_lisNpcs.Remove(t);
            if (Wnd_GameMain.Instance != null&& Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(t.ID);
            }
        }

        //向系统登记移除物品
        public void RemoveThing(Thing t)
        {
            if (!t.IsThingsDataAdd)
            {
                return;
            }
            if (UILogicMode_Select.Instance.CurSelectThing == t)
            {
                UILogicMode_Select.Instance.ClearSelect();
            }
            t.IsThingsDataAdd = false;
            if (t.ThingType == g_emThingType.Npc)
            {
                RemoveNpc2Key(t as Npc, t.Key);
                RemoveNpc(t as Npc);
                return;
            }

            if(t.ThingType == g_emThingType.Building && ((BuildingThing)t).IsVirtualBuilding)
            {
                if (m_VirtualBuildings.TryGetValue(t.Key, out _) == false)
                {
                    return;
                }
                m_VirtualBuildings[t.Key].Remove(t as BuildingThing);
                if(m_VirtualBuildings[t.Key].Count == 0)
                {
                    m_VirtualBuildings.Remove(t.Key);
                }
                return;
            }

            if (t.ThingType == g_emThingType.Item)
            {
                RemoveItem(t);
            }

            // The covered cells are recomputed from the collider at the current key. They must be
            // the same cells that AddThing filled, or the assertion below fires.
            List<int> keys = null;
            if (t.ColliderData != null)
                keys = t.ColliderData.GetObstacle(t.Key);
            else
                keys = new List<int>();
            if (keys.Count == 0)
                keys.Add(t.Key);
            for (int i = 0; i < keys.Count; i++)
            {
                int key = keys[i];
                AreaMgr.Instance.ThingLeave(key, t);
                map.AddBeauty(key, -t.Beauty);

                var gridData = m_Things.GetGridData(key);
                var thingsData = m_ThingsAtGrid.GetGridData(key);

                GException.G_Assert(gridData != null && thingsData != null);
                gridData.Remove((int)t.ThingType);
                thingsData.Remove(t);
            }
            if (t.CheckWorkingAfterPutdown())
            {
                t.SetLightObstacle(true);
                t.SetMissileObstacle(true);
            }
            t.SetFogObstacle(true);

            // Indexes the dictionary directly; the entry exists because AddThing created it for
            // this type.
            m_TypeThings[t.ThingType].Remove(t);
            // Clears message 46 for the stone box found through the stored ID, then resets
            // StoneBoxID.
            if (t.TagData.CheckTag("_StoneBox") > 0)
            {
                MsgMgr.Instance.RemoveMsg(46, ThingMgr.Instance.FindThingByID(StoneBoxID));
                StoneBoxID = 0;
            }
        }

        /// <summary>
        /// Called after t.Key has changed, with the previous key. An oldkey of 0 or less counts as
        /// not previously placed, so nothing is left and no beauty moves. The area entry and the
        /// ThingUpdateGridKey event happen on every real change. NPCs only have their key index
        /// moved.
        /// </summary>
        public void UpdateThingKey(Thing t, int oldkey)
        {
            if (oldkey == t.Key)
            {
                return;
            }
            if (oldkey > 0)
            {
                AreaMgr.Instance.ThingLeave(oldkey, t);
                map.AddBeauty(oldkey, -t.Beauty);
                map.AddBeauty(t.Key, t.Beauty);
            }
            AreaMgr.Instance.ThingEnter(t.Key, t);
            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdateGridKey, t);
            if (t.ThingType == g_emThingType.Npc)
            {
                if (oldkey > 0)
                {
                    RemoveNpc2Key(t as Npc, oldkey);
                }
                if (t.Key > 0)
                {
                    AddNpc2Key(t as Npc);
                }

                return;
            }

            // For ordinary things, only the single oldkey cell is consulted, and a missing cell
            // entry ends the method.
            if (oldkey > 0)
            {
                var gridData = m_Things.GetGridData(oldkey);
                if(gridData == null)
                {
                    return;
                }

                if (gridData.Remove((int)t.ThingType))
                {
                    AddThing(t);
                }
            }

        }
        //获取位置grid上特定类型type的物体
        public Thing GetThingAtGrid(int grid, g_emThingType type)
        {
            if(type == g_emThingType.Npc)
            {
                var list = GetNpcByKey(grid);
                if(list != null && list.Count > 0)
                {
                    return list[0];
                }
                return null;
            }
            var gridData = m_Things.GetGridData(grid);
            if (gridData == null)
            {
                return null;
            }
            Thing goaltype = null;
            gridData.TryGetValue((int)type, out goaltype);
            return goaltype;
        }
        //获取位置grid上的所有物品
        public List<Thing> GetThingsAtGrid(int grid)
        {
            var list = m_ThingsAtGrid.GetGridData(grid);
            return list;
        }

        /// <summary>
        /// A non-empty name takes priority; tag is used only when name is empty. The result is the
        /// live index list, or null.
        /// </summary>
        private List<int> GetItems(string name, string tag = null)
        {
            List<int> items = null;
            if (!string.IsNullOrEmpty(name))
            {
                Name2Items.TryGetValue(name, out items);
            }
            else if (!string.IsNullOrEmpty(tag))
            {
                TagsItems.TryGetValue(tag, out items);
            }
            return items;
        }

        //查找符合-条件-的多个物品
        public List<ItemThing> FindItems(Npc npc, int r, int count, string name, int okey = 0, string tag = null, int tagmin = 0, int tagmax = 9999, Func<ItemThing, bool> con = null, bool accurate = false)
        {
            var items = GetItems(name, tag);
            if(items == null)
            {
                return null;
            }
            if (okey == 0)
                okey = npc.Key;
            List<ItemThing> rs = null;
            for (int i = 0; i < items.Count; i++)
            {
                ItemThing t = ThingMgr.Instance.FindThingByID(items[i]) as ItemThing;
                // Skips unresolved, invalid, hidden, non-actable, fully locked or story-bound
                // items.
                if (t == null || !t.IsValid || t.IsHide || !t.Actable || t.Lock.FreeCount == 0 || t.StoryCMD != 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(name) && t.def.Name != name)
                {
                    continue;
                }
                int distance = GridMgr.Inst.sqrDistance(okey, t.Key);
                if (distance > r * r)
                {
                    continue;
                }
                // When a name is also given, the candidates come from the name list but the tag
                // level is still checked.
                bool tagf = !string.IsNullOrEmpty(tag);
                int lv = 0;
                if (tagf)
                {
                    lv = t.TagData.CheckTag(tag, tagmin, tagmax);
                    if (lv == 0)
                    {
                        continue;
                    }
                }
                if (con != null && !con.Invoke(t))
                {
                    continue;
                }
                // Path checking runs only for candidates that passed every other filter. npc must
                // be non-null here.
                if (World.Instance.map.CheckPath(npc, t.Key, g_emPathEndMode.OnPos, false, true) == 0) continue;

                {
                    if (rs == null)
                    {
                        rs = new List<ObnoVo.ItemThing>();
                    }
                    rs.Add(t);
                    count -= t.FreeCount;
                    if (count <= 0)
                    {
                        break;
                    }
                }
            }

            if (accurate)
            {
                if (count > 0)
                    rs = null;
            }

            return rs;
        }
        /// <summary>
        /// Without issort, returns the first item that passes every filter, in index order. With
        /// issort, returns the lowest score, where score = squared distance − tag level × 1000. For
        /// example, item A at squared distance 400 with level 0 scores 400, while item B at 1600
        /// with level 2 scores −400, so B wins. npc may be null only if okey is given; the path
        /// check is then skipped.
        /// </summary>
        public ItemThing FindItem(Npc npc, int r, string name, int okey = 0, bool issort = false, string tag = null, int tagmin = 0, int tagmax = 9999, Func<ItemThing, bool> con = null, bool StrictSort = false)
        {
            var items = GetItems(name, tag);
            if (items == null)
            {
                return null;
            }
            if (okey == 0 && npc != null)
                okey = npc.Key;

            Thing rs = null;
            int minvalue = int.MaxValue;
            int mintag = 0;
            for (int i = 0; i < items.Count; i++)
            {
                ItemThing t = ThingMgr.Instance.FindThingByID(items[i]) as ItemThing;
                // Unlike FindItems, this also skips items in darkened fog.
                if (t == null || !t.IsValid || t.IsHide || t.Lock.FreeCount == 0 || t.StoryCMD != 0 || t.Actable == false || MapRender.Instance.Fog.IsInDrak(t.Key))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(name) && t.def.Name != name)
                {
                    continue;
                }
                int distance = GridMgr.Inst.sqrDistance(okey, t.Key);
                if (distance > r * r)
                {
                    continue;
                }
                bool tagf = !string.IsNullOrEmpty(tag);
                int lv = 0;
                if (tagf)
                {
                    lv = t.TagData.CheckTag(tag, tagmin, tagmax);
                    if (lv == 0)
                    {
                        continue;
                    }
                    // With StrictSort, an item whose tag level is below the current best's level
                    // is rejected, even if it is closer.
                    if (StrictSort && lv < mintag) continue;
                }
                distance -= lv * 1000;
                // Candidates scoring above the best so far are dropped before the costlier con and
                // path checks. Ties are not replaced below, so the earlier item keeps the spot.
                if (issort && distance > minvalue)
                {
                    continue;
                }
                if (con != null && !con.Invoke(t))
                {
                    continue;
                }
                if (npc != null && World.Instance.map.CheckPath(npc, t.Key, g_emPathEndMode.Touch, false, true) == 0) continue;

                if (!issort)
                {
                    return t;
                }
                if (distance < minvalue)
                {
                    minvalue = distance;
                    rs = t;
                    mintag = lv;
                }
            }
            return rs as ItemThing;
        }

        /// <summary>
        /// Scans every registered item rather than the name or tag index. Filters are the label
        /// list, the Restricts name list, warehouse stock and tag level. Sorting works like
        /// FindItem but weights tags by 10000. npc must be non-null because its key and path are
        /// used.
        /// </summary>
        public ItemThing FindItemByLables(Npc npc, int r, List<g_emItemLable> lables, int okey = 0, bool issort = false, List<string> Restricts = null, string tag = null, int tagmin = 0, int tagmax = 9999, Func<ItemThing, bool> con = null, int need = 0)
        {
            List<Thing> items;
            if(m_TypeThings.TryGetValue(g_emThingType.Item, out items) == false)
            {
                return null;
            }
            if (okey == 0)
                okey = npc.Key;

            Thing rs = null;
            int minvalue = int.MaxValue;
            for (int i = 0; i < items.Count; i++)
            {
                // Assumes every entry in the Item type list is an ItemThing.
                ItemThing t = items[i] as ItemThing;
                if (t.IsValid == false || t.Actable == false || t.IsHide || t.Lock.FreeCount == 0 || t.StoryCMD != 0 || MapRender.Instance.Fog.IsInDrak(t.Key))
                {
                    continue;
                }
                if (lables != null && lables.Contains(t.def.Item.Lable) == false)
                {
                    continue;
                }
                if (Restricts != null && Restricts.Contains(t.def.Name) == false)
                {
                    continue;
                }
                // Requires the warehouse to hold at least need units of this item's name, or the
                // material cost count derived from need.
                if(need > 0)
                {
                    int n = need;
                    if (t.def.Item.BeMaterial != null)
                        n = t.def.Item.BeMaterial.GetCostCount(need);
                    if (World.Instance.Warehouse.GetItemCount(t.def.Name) < n) continue;
                }

                int distance = GridMgr.Inst.sqrDistance(okey, t.Key);
                if (distance > r * r)
                {
                    continue;
                }
                bool tagf = !string.IsNullOrEmpty(tag);
                int lv = 0;
                if (tagf)
                {
                    lv = t.TagData.CheckTag(tag, tagmin, tagmax);
                    if (lv == 0)
                    {
                        continue;
                    }
                }
                distance -= lv * 10000;
                if (issort && distance > minvalue)
                {
                    continue;
                }
                if (con != null && !con.Invoke(t))
                {
                    continue;
                }
                if (World.Instance.map.CheckPath(npc, t.Key, g_emPathEndMode.OnPos, false, true) == 0) continue;

                if (!issort)
                {
                    return t;
                }
                if (distance < minvalue)
                {
                    minvalue = distance;
                    rs = t;
                }
            }
            return rs as ItemThing;
        }


        //查找符合条件-的最近的多个-建筑
        public List<BuildingThing> FindBuildingsNearly(int r, int okey, Func<BuildingThing, bool> con = null, string thingname = null)
        {
            List<BuildingThing> rs = new List<BuildingThing>();
            int maxl = r*r;
            GridMgr.Inst.DoAroundKey(okey, r, (i, node) => {

                BuildingThing b = GetThingAtGrid(node, g_emThingType.Building) as BuildingThing;
                if (b == null || !string.IsNullOrEmpty(thingname) && b.def.Name != thingname)
                {
                    return true;
                }


                if (!b.IsValid || b.BuildingState != g_emBuildingState.Working)
                {
                    return true;
                }
                int distance = GridMgr.Inst.sqrDistance(okey, b.Key);
                // Returning false ends the walk as soon as a working, matching building lies
                // farther than the current best.
                if (distance > maxl)
                {
                    return false;
                }
                if (con != null && !con.Invoke(b))
                {
                    return true;
                }
                if (distance < maxl)
                    rs.Clear();
                maxl = distance;
                rs.Add(b);
                return true;
            });
            return rs;
        }
        //查找符合-条件-的建筑            
        public BuildingThing FindBuilding(List<Thing> buildings, Npc npc, int r, string tag, int okey = 0, bool needworkspace = false, bool issort = false, int tagmin = 0, int tagmax = 9999, Func<BuildingThing, bool> con = null, string thingname = null, bool checkowner = true)
        {
            if (buildings == null || buildings.Count == 0)
            {
                return null;
            }

            Thing rs = null;
            int minvalue = int.MaxValue;
            for (int i = 0; i < buildings.Count; i++)
            {
                BuildingThing b = buildings[i] as BuildingThing;
                if (b == null|| !string.IsNullOrEmpty(thingname) && b.def.Name != thingname)
                {
                    continue;
                }
                if (!b.IsValid || b.BuildingState != g_emBuildingState.Working)
                {
                    continue;
                }
                if (npc != null && checkowner && b.def.Building.OwnerCount > 0 && b.Owners != null && b.Owners.Count > 0 && b.Owners.Contains(npc) == false)
                {
                    continue;
                }
                if (b.Permission != g_emBuildingPermission.None && npc != null)
                {
                    // A continue inside this switch applies to the enclosing for loop, so it
                    // rejects the building.
                    switch (b.Permission)
                    {
                        case g_emBuildingPermission.JustRoom:
                            if (b.AtRoom != null && !b.AtRoom.m_lisOwner.Contains(npc))
                                continue;
                            break;
                        case g_emBuildingPermission.Disciple:
                            if (!npc.IsDisciple)
                                continue;
                            break;
                        case g_emBuildingPermission.Worker:
                            if (npc.Rank != g_emNpcRank.Worker)
                                continue;
                            break;
                    }
                }
                // Distance is measured from okey when it is positive or npc is null, otherwise
                // from npc.Key.
                int distance = GridMgr.Inst.sqrDistance(okey > 0 || npc == null ? okey : npc.Key, b.Key);
                if (distance > r * r)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tag))
                {
                    int tagnum = b.TagData.CheckTag(tag, tagmin, tagmax);
                    if (tagnum == 0)
                    {
                        continue;
                    }
                    distance -= tagnum * 10;
                }
                if (npc !=null && npc.MyBed == b) distance -= 100;
                if (issort && distance >= minvalue)
                {
                    continue;
                }
                if (con != null && !con.Invoke(b))
                {
                    continue;
                }
                if (needworkspace && b.CheckWorkSpace() <= 0)
                {
                    continue;
                }

                // The building must have a touch cell the NPC can walk to. Player-owned NPCs pass
                // that flag through to the check.
                if (npc!=null && b.GetWalkAbleTouchGrid(npc.Key, false, true, npc.IsPlayerThing) == 0) continue;

                if (!issort)
                {
                    return b;
                }
                minvalue = distance;
                rs = b;
            }
            return rs as BuildingThing;
        }
        /// <summary>
        /// Searches all registered buildings. Returns null when none of that type has ever been
        /// registered.
        /// </summary>
        public BuildingThing FindBuilding(Npc npc, int r, string tag, int okey = 0, bool needworkspace = false, bool issort = false, int tagmin = 0, int tagmax = 9999, Func<BuildingThing, bool> con = null, string thingname = null, bool checkowner = true)
        {
            List<Thing> buildings = null;
            if (m_TypeThings.TryGetValue(g_emThingType.Building, out buildings) == false)
            {
                return null;
            }
            return FindBuilding(buildings, npc, r, tag, okey, needworkspace, issort, tagmin, tagmax, con, thingname, checkowner);
        }


    }
}
