/*
 * Holds the items a thing carries and its outstanding requests ("begs") for items it wants, and
 * keeps the world warehouse's need counts and the lock counts in step with both. A request is a
 * GetingData. It adds warehouse need and locks its count through a LockTool against a BagBegItem
 * command. AddItem pays it off as matching items arrive and finishes the command once the locked
 * total reaches zero. Items are saved as IDs by GetSaveData and resolved in AfterLoad, which must
 * follow LoadSaveData; requests and counters go through JSON. Most changes raise BagUpdate or
 * BagBegUpdate.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ObnoVo.SaveLoad;
namespace ObnoVo
{
    /// <summary>
    /// Opt-in serialization: only members marked JsonProperty (max count, request list, ID counter)
    /// go to JSON; the item list is saved separately as IDs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ThingsBag : SLClassDataAddion<SL_Bag>
    {
        public enum emBegType
        {
            None,
            Build,
            MakeItem,
            Drive
        }
        /// <summary>
        /// One slice returned by FindItemsByLables: the item, how many of it to take, and the
        /// caller's flag.
        /// </summary>
        public class ItemPackage
        {
            public ExParam Item;
            public int Count;
            public int Flag;
        }
        /// <summary>
        /// An outstanding request, by name or by labels. count is the amount asked for. rcount is
        /// the amount required for the chosen concrete item, which SetRealItem may scale by
        /// material cost. locktool holds what is still locked for the request's command.
        /// </summary>
        public class GetingData
        {
            /// <summary>
            /// Persisted ID of the request's command; the cmd property resolves it lazily through
            /// CommandMgr, so the link survives save and reload.
            /// </summary>
            public int CMDID;
            [JsonIgnore]
            private CommandBagBegItem _cmd;
            public int ID;
            public bool IsVaild;
            public int TaskID;
            public int OwnerID;
            public string name;
            public List<g_emItemLable> lables;
            public List<string> restricts;
            public int count;
            public int rcount;
            public string tag;
            public int tagmin;
            public int tagmax = 9999;
            public LockTool locktool;
            public emBegType begtype;
            /// <summary>
            /// The setter stores only the ID and drops the cache, so the next read looks the
            /// command up again; assigning null sets CMDID to 0, after which reads return null.
            /// </summary>
            public CommandBagBegItem cmd { get 
                { 
                    if (CMDID != 0 && _cmd == null)
                    {
                        _cmd = CommandMgr.Instance.FindCommandByID(CMDID) as CommandBagBegItem;
                    }
                    return _cmd;
                }
                set
                {
                    if (value == null)
                        CMDID = 0;
                    else
                        CMDID = value.ID;

                    _cmd = null;
                } 
            }

            public GetingData()
            { 
            }

            /// <summary>
            /// Starts a valid request whose real count equals the asked count and whose LockTool
            /// total is that count for the owner.
            /// </summary>
            public GetingData(string n, int c, Thing Owner, string _tag = null,int levelmin = 0,int levelmax = 9999)
            {
                IsVaild = true;
                name = n;
                count = c;
                rcount = c;
                tag = _tag;
                tagmin = levelmin;
                tagmax = levelmax;
                OwnerID = Owner.ID;
                locktool = new LockTool(count,Owner);
            }
            /// <summary>
            /// Undoes SetRealItem on a label request. It withdraws need for the chosen name at
            /// rcount, restores need of count under each label, clears the name and brings rcount
            /// and the locks back to count. Requests without labels return at once.
            /// </summary>
            public void ClearRealItem()
            {
                if (lables == null || lables.Count == 0)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(name))
                {
                    World.Instance.Warehouse.RemoveItemNeed(rcount,name);
                }
                foreach (var l in lables)
                {
                    World.Instance.Warehouse.AddItemNeed(count, null, l);
                }
                name = null;
                SetRealCount(count,cmd);
            }
            /// <summary>
            /// Binds a label request to a concrete def. It first withdraws the old need: per label
            /// at count if no name was chosen, otherwise the name at rcount. Except for Drive
            /// requests, count passes through the def's material cost; a cost of 6 for count 4
            /// makes rcount 6 and locks 2 more.
            /// </summary>
            public void SetRealItem(ThingDef def,Command cmd)
            {
                if (lables == null || lables.Count == 0)
                {
                    return;
                }
                if (string.IsNullOrEmpty(name))
                {
                    foreach (var l in lables)
                    {
                        World.Instance.Warehouse.RemoveItemNeed(count, null, l);
                    }
                }
                else
                {
                    World.Instance.Warehouse.RemoveItemNeed(rcount, name);
                }
                name = def.Name;
                int c = count;
                if (begtype != emBegType.Drive)
                {
                    c = def.Item.BeMaterial.GetCostCount( count);
                }
                World.Instance.Warehouse.AddItemNeed( c,name);
                SetRealCount(c, cmd);
            }
            /// <summary>
            /// Moves rcount to c and adjusts the locks by the difference. Going from 4 to 6 raises
            /// the total to 6, then locks 2. Going from 6 to 4 unlocks 2 first, then lowers the
            /// total. With no difference it returns before touching the LockTool.
            /// </summary>
            void SetRealCount(int c,Command cmd)
            {
                int add = c - rcount;
                rcount = c;
                if (add == 0)
                {
                    return;
                }
                if (add > 0)
                {
                    locktool.ChangeTotalCount(c);
                    locktool.Lock(cmd,add);
                }
                else
                {
                    locktool.UnLock(cmd, -add);
                    locktool.ChangeTotalCount(c);
                }
            }
            /// <summary>
            /// Looks up the owner by OwnerID on each call, asserts it has a bag and adds a newly
            /// created item of this id and count.
            /// </summary>
            public void CatchItem(string id,int v)
            {
                Thing t = ThingMgr.Instance.FindThingByID(OwnerID);
                ThingsBag bag = t.Bag;
                GException.G_Assert(bag != null);
                bag.AddItem(id, v);
            }
            /// <summary>
            /// Amount still outstanding, read from the LockTool's free count.
            /// </summary>
            public int NeedCount { get { return locktool.FreeCount; } }
            
        }
        /// <summary>
        /// 0 means no limit; otherwise AddItem refuses items once this many are held.
        /// </summary>
        [JsonProperty]
        private int m_nMaxCount;
        /// <summary>
        /// Not serialized; set by the constructor or by AfterLoad.
        /// </summary>
        private Thing m_cOwner;
        [JsonProperty]
        public List<GetingData> m_lisGetingList = new List<GetingData>();
        /// <summary>
        /// Not in JSON; saved as IDs by GetSaveData and rebuilt in AfterLoad.
        /// </summary>
        public List<ItemThing> m_lisItems = new List<ItemThing>();
        [JsonProperty]
        private int GetDataMID;
        /// <summary>
        /// Invoked with false both when an item is added (outside loading) and when one is removed.
        /// </summary>
        public Action<ItemThing,bool> EventOnItemChange;
        public ThingsBag(Thing owner,int maxcount = 0)
        { 
            m_cOwner = owner;
            m_nMaxCount = maxcount;
        }

        public ThingsBag()
        { 
        }

        public bool AngBegExist { get { return m_lisGetingList.Count > 0; } }

        /// <summary>
        /// Returns null when no request has that ID.
        /// </summary>
        public GetingData GetGetingData(int id)
        {
            return m_lisGetingList.Find((GetingData data) => { return data.ID == id; });
        }
        public override SL_Bag GetSaveData()
        {
            SL_Bag _data = new SL_Bag();
            foreach (var item in m_lisItems)
            {
                _data.Items.Add(item.ID);
            }
            return _data;
        }
        SL_Bag loaddata;
        public override void LoadSaveData(SL_Bag data)
        {
            loaddata = data;
        }
        /// <summary>
        /// Must run after LoadSaveData, once the item things exist; IDs that no longer resolve to
        /// an ItemThing are skipped. Finish handlers are not saved, so they are attached again
        /// here. Each request's warehouse need is re-added at its locked count, by name or once per
        /// label.
        /// </summary>
        public void AfterLoad(Thing owner)
        {
            m_cOwner = owner;
            foreach (var id in loaddata.Items)
            {
                ItemThing item = ThingMgr.Instance.FindThingByID(id) as ItemThing;
                if (item != null)
                {
                    item.InWhoseBag = owner.ID;
                    AddItem(item);
                }
            }

            foreach (var gd in m_lisGetingList)
            {
                if (gd.cmd != null)
                {
                    // gd is the foreach variable, so each handler captures its own request.
                    gd.cmd.EventOnFinished += (del) =>
                    {
                        gd.locktool.UnLockAllByOwner(gd.cmd);
                    };
                }
                if (!string.IsNullOrEmpty(gd.name))
                {
                    World.Instance.Warehouse.AddItemNeed(gd.locktool.LockCount, gd.name);
                }
                else
                {
                    foreach (var l in gd.lables)
                    {
                        World.Instance.Warehouse.AddItemNeed(gd.locktool.LockCount, null, l);
                    }
                }
            }
            loaddata = null;
            EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, m_cOwner, new object[] { });
        }
        void _ItemDestroy(Thing thing)
        {
            RemoveItem(thing as ItemThing);
        }

        /// <summary>
        /// Collects first because DropItem removes from m_lisItems; key 0 drops at the owner's Key.
        /// </summary>
        public void DropAllTask(int id)
        {
            List<ItemThing> removelist = new List<ItemThing>();
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing item = m_lisItems[i];
                if (item.TaskFlag == id)
                {
                    removelist.Add(item);
                }
            }
            foreach (var item in removelist)
            {
                DropItem(item,0);
            }
        }

        /// <summary>
        /// Every field must match. The label list is compared by reference, not by contents, and
        /// reading each candidate's cmd may trigger a lookup.
        /// </summary>
        GetingData FindSameGetingData(string name, List<g_emItemLable> lable, emBegType begtype, string tag, int levelmin, int levelmax)
        {
            GetingData gd = m_lisGetingList.Find((GetingData data) =>
            {
                return data.name == name && data.cmd.BegType == begtype && data.tag == tag && data.tagmin == levelmin && data.tagmax == levelmax && data.lables == lable;
            });
            return gd;
        }

        /// <summary>
        /// 添加拿取请求
        /// </summary>
        public void AddBegItem(ItemThing item, int count,string carrycmd = "Carry")
        {
            // Puts the Carry command (or the one named) on the item for count units toward the
            // owner, and gives the owner a BagCarryItem command wrapping it. The item needs at
            // least count free units.
            GException.G_Assert(item.FreeCount >= count);
            Command cmd = item.AddCommand(carrycmd, new object[] { count, m_cOwner });
            cmd.Priority = 1;
            cmd.DisCheckAct = true;
            m_cOwner.AddCommand("BagCarryItem", new object[] { cmd });
        }

        /// <summary>
        /// Registers need for count of name, lists the request, passes it to a new BagBegItem
        /// command and locks count against that command. The finish handler releases every lock the
        /// command holds.
        /// </summary>
        public GetingData AddBegItem(string name, int count, emBegType begtype,string tag = null, int levelmin = 0, int levelmax = 9999, g_emBehaviourWorkKind workkind = g_emBehaviourWorkKind.None)
        {
            World.Instance.Warehouse.AddItemNeed(count,name);
            GetingData getdata = new GetingData(name, count, m_cOwner, tag, levelmin, levelmax);
            getdata.begtype = begtype;
            getdata.ID = GetDataMID++;
            m_lisGetingList.Add(getdata);
            var cmd = m_cOwner.AddCommand("BagBegItem", new object[] { getdata, begtype, workkind }) as CommandBagBegItem;
            getdata.locktool.Lock(cmd, count);
            getdata.cmd = cmd;
            cmd.EventOnFinished += (del) =>
            {
                getdata.locktool.UnLockAllByOwner(cmd);
            };
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
            EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, m_cOwner, new object[] { });
            return getdata;
        }

        /// <summary>
        /// Need is added under every label for the full count, so count 3 with two labels adds 3 to
        /// each; the name stays null until SetRealItem picks one.
        /// </summary>
        public GetingData AddBegItemByLables(List<g_emItemLable> lables,int count, emBegType begtype, List<string> Restricts = null,string tag = null, int levelmin = 0, int levelmax = 9999, g_emBehaviourWorkKind workkind = g_emBehaviourWorkKind.None)
        {
            foreach (var item in lables)
            {
                World.Instance.Warehouse.AddItemNeed(count, null,item);            
            }
            GetingData getdata = new GetingData(null, count, m_cOwner, tag,levelmin,levelmax);
            getdata.lables = lables;
            getdata.restricts = Restricts;
            getdata.begtype = begtype;
            getdata.ID = GetDataMID++;
            m_lisGetingList.Add(getdata);
            var cmd = m_cOwner.AddCommand("BagBegItem", new object[] { getdata, begtype, workkind}) as CommandBagBegItem;
            getdata.locktool.Lock(cmd, count);
            getdata.cmd = cmd;
            cmd.EventOnFinished += (del) =>
            {
                getdata.locktool.UnLockAllByOwner(cmd);
            };
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
            EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, m_cOwner, new object[] { });
            return getdata;
        }
        public void Step(float dt)
        { 

        }
        /// <summary>
        /// Drops every item at the owner's Key without calling RemoveItem. Handlers, task flags and
        /// owner locks are therefore cleared here item by item, and the list is emptied once at the
        /// end.
        /// </summary>
        public void DropAll()
        {
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing item = m_lisItems[i];
                item.EventOnDestroy -= OnItemDestroy;
                item.EventOnCountChange -= OnThingChange;
                item.TaskFlag = 0;
                item.Lock.UnLockAllByOwner(m_cOwner);
                m_cOwner.map.DropItem(item, m_cOwner.Key, true, true, false, !m_cOwner.IsPlayerThing, 0f);
            }
            m_lisItems.Clear();
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }
        /// <summary>
        /// Items not in the bag are only logged. A key of 0 or less falls back to the owner's Key.
        /// The sixth argument is true for non-player owners and for visitor NPCs.
        /// </summary>
        public void DropItem(ItemThing item,int key = 0)
        {
            if (!ItemInBag(item))
            {
                KLog.Err("DropItem not inbag");
                return;
            }
            RemoveItem(item);
            item.Lock.UnLockAllByOwner(m_cOwner);
            m_cOwner.map.DropItem(item, key > 0 ? key: m_cOwner.Key, true, true, true, !m_cOwner.IsPlayerThing || (m_cOwner.ThingType == g_emThingType.Npc && (m_cOwner as Npc).IsVistor), 0f);
        }
        /// <summary>
        /// Iterates a copy and detaches the handlers before removing each item from ThingMgr, so
        /// this bag's OnItemDestroy is not reached during the loop.
        /// </summary>
        public void DelAll()
        {
            List<ItemThing> removelist = new List<ItemThing>();
            removelist.AddRange(m_lisItems);
            for (int i = 0; i < removelist.Count; i++)
            {
                ItemThing item = removelist[i];
                item.TaskFlag = 0;
                item.EventOnDestroy -= OnItemDestroy;
                item.EventOnCountChange -= OnThingChange;
                ThingMgr.Instance.RemoveThing(item, false, false);
            }
            m_lisItems.Clear();
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }
        void OnThingChange(Thing t,int change)
        {
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }
        /// <summary>
        /// A destroyed item that was found and flagged for the warehouse has its count added back
        /// to the warehouse tally before it leaves the bag.
        /// </summary>
        void OnItemDestroy(Thing t)
        {
            ItemThing item = t as ItemThing;
            if (item.BeFound && item.Add2Warehouse)
            {
                World.Instance.Warehouse.ChangeItemCount(item, item.Count,false);
            }

            RemoveItem(item);
        }

        /// <summary>
        /// Returns null with no change when the bag is full. A found item has its count taken off
        /// the warehouse and its warehouse flag cleared.
        /// </summary>
        public ItemThing AddItem(ItemThing thing,GetingData gdata = null)
        {
            if (m_nMaxCount > 0 && m_lisItems.Count >= m_nMaxCount)
            {
                return null;
            }
            if (thing.BeFound)
            {
                World.Instance.Warehouse.ChangeItemCount(thing, -thing.Count, false);
                thing.Add2Warehouse = false;
            }
            thing.InWhoseBag = m_cOwner.ID;
            thing.PickUp();
            m_lisItems.Add(thing);
            thing.EventOnDestroy += OnItemDestroy;
            thing.EventOnCountChange += OnThingChange;
            // Pays a request with rs = min(rcount, item count). With rcount 5 and an item of 3, it
            // unlocks 3, lowers the total by 3, cuts warehouse need by 3 and tags the item with
            // the request's task. At total 0 the command finishes and the request is dropped
            // without touching need again, since need was cut as items arrived. A MakeItem request
            // also steps the production machine, which requires the owner to be a BuildingThing.
            if (gdata != null)
            {
                GException.G_LogProcessError(m_lisGetingList.Contains(gdata));

                if (gdata != null)
                {
                    int num = gdata.rcount;
                    int rs = Math.Min(num, thing.Count);
                    gdata.locktool.UnLock(gdata.cmd, rs);
                    gdata.locktool.ChangeTotalCount(gdata.locktool.ToltalCount - rs);
                    if (string.IsNullOrEmpty(gdata.name))
                    {
                        foreach (var l in gdata.lables)
                        {
                            World.Instance.Warehouse.RemoveItemNeed(rs,null ,l);
                        }
                    }
                    else
                    {
                        World.Instance.Warehouse.RemoveItemNeed(rs, gdata.name);
                    }
                    thing.TaskFlag = gdata.TaskID;
                    if (gdata.locktool.ToltalCount == 0)
                    {
                        gdata.cmd.FinishCommand(true, false);
                        RemoveGetDate(gdata);
                        if (gdata.begtype == emBegType.MakeItem)
                        {
                            ((m_cOwner as BuildingThing).ProduceMachine).Step(0);
                        }
                    }
                    EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, m_cOwner, new object[] { });
                }
            }
            // Item-change and BagUpdate notices are withheld while the world is loading.
            if (!WorldMgr.Instance.IsLoading)
            {
                if (EventOnItemChange != null)
                {
                    EventOnItemChange.Invoke(thing, false);
                }
                EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
            }
            return thing;
        }

       /// <summary>
       /// With need true, the remaining lock total is withdrawn from warehouse need, by name or
       /// under each label; AddItem passes false because it already withdrew need per item.
       /// </summary>
       void RemoveGetDate(GetingData gdata, bool need = false)
        {
            if (need)
            {
                if (!string.IsNullOrEmpty(gdata.name))
                {
                    World.Instance.Warehouse.RemoveItemNeed(gdata.locktool.ToltalCount,gdata.name);
                }
                else
                {
                    foreach (var l in gdata.lables)
                    {
                        World.Instance.Warehouse.RemoveItemNeed(gdata.locktool.ToltalCount, null, l);
                    }
                }
            }
            m_lisGetingList.Remove(gdata);
            EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, m_cOwner, new object[] { });
        }

        /// <summary>
        /// Creates the item on the owner's map and returns it even when the bag was full and
        /// refused it.
        /// </summary>
        public ItemThing AddItem(string id, int count)
        {
            ItemThing item = ThingMgr.Instance.AddItemThing(0, id, m_cOwner.map, count);
            AddItem(item);
            return item;
        }
        /// <summary>
        /// None matches every type and taskid 0 every task. Matches are gathered first so the list
        /// is not changed mid-enumeration. Each command then finishes with false, and the request
        /// is removed along with its remaining need.
        /// </summary>
        public void RemoveBeg(emBegType type = emBegType.None, int taskid = 0)
        {
            List <GetingData> removelist = new List<GetingData>();
            foreach (var item in m_lisGetingList)
            {
                if (type == emBegType.None || item.begtype == type)
                {
                    if (taskid == 0 || item.TaskID == taskid)
                    {
                        item.IsVaild = false;
                        removelist.Add(item);
                    }
                }
            }
            foreach (var item in removelist)
            {
                if (item.cmd != null)
                {
                    item.cmd.FinishCommand(false, false);
                }
                RemoveGetDate(item,true);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }

        /// <summary>
        /// Returns the item untouched when it is not in the bag. Otherwise it releases the owner's
        /// locks on it, clears its bag owner and task flag, and detaches the handlers.
        /// </summary>
        public ItemThing RemoveItem(ItemThing thing)
        {
            if (m_lisItems.Remove(thing))
            {
                thing.Lock.UnLockAllByOwner(m_cOwner);
                thing.InWhoseBag = 0;
                if (EventOnItemChange != null)
                {
                    EventOnItemChange.Invoke(thing, false);
                }
                thing.TaskFlag = 0;
                thing.EventOnDestroy -= OnItemDestroy;
                thing.EventOnCountChange -= OnThingChange;
                EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
            }
            return thing;
        }

        public bool ItemInBag(ItemThing thing)
        {
            return m_lisItems.Contains(thing);
        }
        /// <summary>
        /// Sums free units of items whose tag check is nonzero and that pass con, whatever their
        /// task flag.
        /// </summary>
        public int GetItemCountByTag(string tag,int min = 0,int max = 9999, Func<ItemThing, bool> con = null)
        {
            int count = 0;
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing item = m_lisItems[i];
                int addlv = item.TagData.CheckTag(tag, min, max);
                if (addlv == 0)
                {
                    continue;
                }
                if (con != null && !con(item))
                {
                    continue;
                }
                count += item.FreeCount;
            }
            return count;
        }
        /// <summary>
        /// Only items with exactly this task flag, a positive tag check and free units qualify.
        /// Without issort the first one is returned; with it the highest tag check wins, the first
        /// one on a tie. Returns null when none qualify.
        /// </summary>
        public ItemThing FindItemByTag(string tag, bool issort = false, int min = 0, int max = 9999, Func<ItemThing, bool> con = null, int taskflag = 0)
        {
            int oldganration = int.MinValue;
            ItemThing oldThing  = null;
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing item = m_lisItems[i];
                if (item.TaskFlag != taskflag)
                {
                    continue;
                }
                int addlv = item.TagData.CheckTag(tag, min, max);
                if (addlv == 0)
                {
                    continue;
                }
                if (con != null && !con(item))
                {
                    continue;
                }
                if (addlv > 0 && item.FreeCount > 0)
                {
                    if (!issort)
                    {
                        return item;

                    }
                    if (addlv > oldganration)
                    {
                        oldganration = addlv;
                        oldThing = item;
                    }
                }
            }
            return oldThing;
        }

        /// <summary>
        /// The target amount comes from the material cost of the first matching item. For count 4
        /// costing 6, with free units 4 and then 5, this gives packages of 4 and 2. Returns null
        /// unless the whole amount is found, including when lables is null.
        /// </summary>
        public List<ItemPackage> FindItemsByLables(List<g_emItemLable> lables, int count, List<string> Restricts = null ,string tag = null,int levelmin = 0,int levelmax = 9999,int flag = 0, int taskflag = 0, string must = null)
        {
            int need = 0;
            List<ItemPackage> res = new List<ItemPackage>();
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing item = m_lisItems[i];
                if (item.TaskFlag != taskflag)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(must) && item.def.Name != must)
                {
                    continue;
                }
                if (Restricts != null && !Restricts.Contains(item.def.Name))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tag) && item.TagData.CheckTag(tag, levelmin, levelmax) == 0)
                {
                    continue;
                }
                if (lables != null &&  lables.Contains(item.def.Item.Lable)&& item.FreeCount > 0)
                {
                    if (need == 0)
                    {
                        need = item.def.Item.BeMaterial.GetCostCount(count);
                    }
                    int fc = Mathf.Min(item.FreeCount,need);
                    res.Add(new ItemPackage() { Item = ExParam.Create(item), Count = fc,Flag = flag });
                    need -= fc;
                    if (need <= 0)
                    {
                        return res;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// An empty item or tag matches anything. taskflag -1 disables the task filter; otherwise
        /// items with task flag 0 or below always count and others only on equality. free picks
        /// free units over the full count.
        /// </summary>
        public int GetItemCount(string item, string tag = null,int levelmin = 0, int levelmax = 9999, int taskflag = -1,bool free = true)
        {
            int count = 0;
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing fi = m_lisItems[i];
                if (!string.IsNullOrEmpty(item) && fi.def.Name != item)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tag) && fi.TagData.CheckTag(tag, levelmin, levelmax) == 0)
                {
                    continue;
                }
                if (taskflag >= 0 && fi.TaskFlag > 0 && fi.TaskFlag != taskflag)
                {
                    continue;
                }
                if (free)
                {
                    count += fi.FreeCount;
                }
                else
                {
                    count += fi.Count;
                }
            }
            return count;
        }
        /// <summary>
        /// Collects items with exactly this task flag and returns as soon as their free units cover
        /// count. Otherwise pending requests with the same name and task ID are taken off need too.
        /// For count 5 with 2 free and a request for 4, need ends at -1. The list is then returned
        /// only when awayreturn is true, else null.
        /// </summary>
        public List<ItemThing> FindItem(string item, int count, out int need, bool awayreturn = false , string tag = null, int levelmin = 0, int levelmax = 9999, int taskfalg = 0)
        {
            need = count;
            List<ItemThing> res = new List<ItemThing>();
            for (int i = 0; i < m_lisItems.Count; i++)
            {
                ItemThing fi = m_lisItems[i];
                if (fi.TaskFlag != taskfalg)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(item) && fi.def.Name != item)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tag) && fi.TagData.CheckTag(tag, levelmin, levelmax) == 0)
                {
                    continue;
                }
                if (fi.FreeCount > 0)
                {
                    res.Add(fi);
                    need -= fi.FreeCount;
                    if (need <= 0)
                    {
                        return res;
                    } 
                }
            }
            if (!awayreturn)
                res = null;
            for (int i = 0; i < m_lisGetingList.Count; i++)
            {
                GetingData gi = m_lisGetingList[i];
                if (gi.name == item && gi.TaskID == taskfalg)
                {
                    need -= gi.count;
                    if (need <= 0)
                    {
                        return res;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Asserts that FindItem covered count, then takes from each found item up to the amount
        /// still owed.
        /// </summary>
        public void CostItem(string name,int count, string tag = null, int levelmin = 0, int levelmax = 9999, int taskflag = 0)
        {
            int need;
            List<ItemThing> items = FindItem(name, count, out need, true, tag, levelmin,levelmax, taskflag);
            GException.G_Assert(need <= 0);
            for (int i = 0; i < items.Count; i++)
            {
                ItemThing item = items[i];
                if (item.TaskFlag != taskflag)
                {
                    continue;
                }
                int add = Math.Min(count, item.FreeCount);
                CostItem(item,add);
                count -= add;
            }
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }

        /// <summary>
        /// count 0 means all free units. An item left invalid by SubCount is taken out of the list,
        /// and its bag owner and task flag are cleared.
        /// </summary>
        public void CostItem(ItemThing item, int count = 0)
        {
            if (count == 0)
            {
                count = item.FreeCount;
            }
            item.SubCount(count);
            if (!item.IsValid)
            {
                item.InWhoseBag = 0;
                m_lisItems.Remove(item);
                item.TaskFlag = 0;
            }
            EventMgr.Instance.EventTrigger(g_emEvent.BagUpdate, m_cOwner, new object[] { });
        }
        /// <summary>
        /// Lists each item's name and count, then each request's name and outstanding amount.
        /// </summary>
        public string GetDebugLog()
        {
            string str = "Items:\n";
            foreach (var item in m_lisItems)
            {
                str = str + item.def.Name + ":" + item.Count + "\n";
            }
            str = str + "Geting:\n";
            foreach (var item in m_lisGetingList)
            {
                str = str + item.name + ":" + item.NeedCount + "\n";
            }
            return str;
        }

    }
}
