/*
 * A storage or field slot inside an area that holds at most one current thing, referenced by ID,
 * and uses its Lock total as remaining capacity. PutInThing merges items of the same kind into the
 * current stack, drops rejected things at the slot's key, or adopts the thing. Adopting records
 * its def in LockThingDef and subtracts its count from capacity. PickOutThing gives capacity back
 * and frees the reservation once the slot is empty and unlocked. Thing.ChangeCount keeps capacity
 * in step when a stored thing's count changes. On each step, CMD-type slots remove themselves once
 * no command is left, and other slots hand over to their area's SpaceStep.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 区域中的一个储位（仓库格，田地格），或挂命令用的CMD实物
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SpaceThing : Thing
    {
        [JsonProperty]
        public int Index;
        /// <summary>
        /// The def this slot is reserved for; null accepts any item. The first adopted thing sets
        /// it, and PickOutThing clears it when the slot empties with no lock held.
        /// </summary>
        [JsonProperty]
        public ThingDef LockThingDef;
        /// <summary>
        /// Persisted area ID. The area object itself is not serialized, so ParentArea resolves it
        /// from this ID after load.
        /// </summary>
        [JsonProperty]
        protected int m_nAreaID;
        /// <summary>
        /// ID of the stored thing, 0 for none. CurThing resets it when the ID has gone stale.
        /// </summary>
        [JsonProperty]
        protected int m_nCurID;

        private AreaBase m_cParentArea;

        public SpaceThing()
        {
        }

        public SpaceThing(Map _map, g_emThingType type) : base(type, _map, g_emThingDir.Down)
        {
        }

        /// <summary>
        /// Looked up lazily and cached. An area ID of 0 means no area, so the result is null.
        /// </summary>
        public AreaBase ParentArea
        {
            get
            {
                if (m_cParentArea == null && m_nAreaID > 0)
                {
                    m_cParentArea = AreaMgr.Instance.FindAreaByID(m_nAreaID);
                }
                return m_cParentArea;
            }
        }

        public Thing CurThing
        {
            get
            {
                // The stored thing counts only while it exists, is valid and still points back to
                // this slot. Otherwise the ID is cleared, so later calls skip the lookup.
                if (m_nCurID <= 0) return null;
                Thing t = ThingMgr.Instance.FindThingByID(m_nCurID);
                if (t == null || !t.IsValid || t.SpaceThing != this)
                {
                    m_nCurID = 0;
                    return null;
                }
                return t;
            }
        }

        /// <summary>
        /// area must not be null, because its ID is read.
        /// </summary>
        public void SetArea(AreaBase area, int index)
        {
            m_cParentArea = area;
            m_nAreaID = area.ID;
            Index = index;
        }

        public override void OnInit(ThingDef def, bool load = false)
        {
            // Only on fresh creation: capacity starts at def.MaxStack, raised to at least 1
            // (MaxStack 0 gives 1). When loading, the saved Lock is kept as it is.
            if (!load && Lock != null)
            {
                Lock.ChangeTotalCount(Mathf.Max(1, def.MaxStack), false);
            }
        }

        //区域新建时格子上已有的东西放进来
        public void FindThingAtGrid()
        {
            // Plant areas look for a plant on the cell and other areas for an item. Plants are
            // always taken; items are taken only when the area is storage. Things already held by
            // any slot are skipped.
            if (ParentArea == null) return;
            g_emThingType type = ParentArea.def.IsPlant > 0 ? g_emThingType.Plant : g_emThingType.Item;
            Thing t = map.Things.GetThingAtGrid(Key, type);
            if (t != null && t.SpaceThing == null && (type == g_emThingType.Plant || ParentArea.def.IsStorage > 0))
            {
                PutInThing(t);
            }
        }

        public void PutInThing(Thing t)
        {
            // A thing already in this slot is a no-op. Calling CurThing here may also clear a
            // stale ID.
            if (t == null || t.SpaceThing == this) return;
            Thing cur = CurThing;
            if (cur != null && cur != t)
            {
                //同种物品合并到已有的堆上
                if (cur.def == t.def && t.ThingType == g_emThingType.Item)
                {
                    // Amount that still fits on the stack. Example: MaxStack 100, current 80,
                    // incoming 50 gives n = 20. A stack already at or over MaxStack gives 0, and
                    // the incoming thing is dropped.
                    int n = Mathf.Min(t.Count, Mathf.Max(0, cur.def.MaxStack - cur.Count));
                    if (n > 0)
                    {
                        // Ling moves in proportion to the amount moved: LingV 10 with 20 of 50
                        // moved gives 4.
                        float ling = t.LingV * n / t.Count;
                        // cur belongs to this slot, so Thing.ChangeCount also lowers this slot's
                        // capacity by n.
                        cur.ChangeCount(cur.Count + n, false);
                        cur.AddLing(ling);
                        if (n >= t.Count)
                        {
                            ThingMgr.Instance.RemoveThing(t, true);
                        }
                        else
                        {
                            // The rest keeps the remaining ling and is placed through map.DropItem
                            // at this slot's key.
                            t.AddLing(-ling);
                            t.ChangeCount(t.Count - n, false);
                            map.DropItem(t as ItemThing, Key, true, true, true);
                        }
                        return;
                    }
                }
                // A different def, a non-item, or a full stack cannot merge, so the incoming thing
                // is dropped at the key instead.
                map.DropItem(t as ItemThing, Key, true, true, true);
                return;
            }
            // A thing lying on another cell is picked up first. Thing.PickUp also releases it from
            // any previous slot; the thing is placed on this key further down.
            if (t.AtG && t.Key != Key) t.PickUp();
            //锁定被拒的搬运者带来的东西，别种的或放不下的，放在旁边
            if (LockThingDef != null && t.ThingType == g_emThingType.Item && (LockThingDef != t.def || t.Count > Lock.ToltalCount))
            {
                map.DropItem(t as ItemThing, Key, true, true, true);
                return;
            }
            // The first occupant reserves the slot. Capacity becomes the smaller of the two max
            // stacks: slot 100 and item 50 give 50.
            if (LockThingDef == null)
            {
                LockThingDef = t.def;
                Lock.ChangeTotalCount(Mathf.Min(def.MaxStack, t.def.MaxStack), false);
            }
            //放进来的数量占去储位的容量，搬运中的锁定不变
            m_nCurID = t.ID;
            // This back-reference is what CurThing checks.
            t.SpaceThing = this;
            // Example: capacity 50 with 30 put in leaves 20.
            Lock.ChangeTotalCount(Lock.ToltalCount - t.Count, false);
            // Only things not on the ground need placing. Things still on the ground are already
            // at Key, because the step above picked up any that were elsewhere.
            if (!t.AtG)
            {
                t.SetPostion(Key, false, true);
            }
        }

        /// <summary>
        /// count is the amount being taken; Thing.PickUp passes its whole Count.
        /// </summary>
        public void PickOutThing(int count)
        {
            Thing cur = CurThing;
            // Capacity is returned before the emptiness check. Example: capacity 20, taking all 30
            // raises it to 50.
            Lock.ChangeTotalCount(Lock.ToltalCount + count, false);
            if (cur == null || count >= cur.Count)
            {
                m_nCurID = 0;
                // With no lock held, the reservation is dropped and capacity resets to the slot's
                // own max stack, discarding any smaller item limit.
                if (Lock.LockCount == 0)
                {
                    LockThingDef = null;
                    Lock.ChangeTotalCount(Mathf.Max(1, def.MaxStack), false);
                }
            }
        }

        public Command AddSpaceCommand(string name, params object[] objs)
        {
            return AddCommand(name, objs);
        }

        protected override void OnStep(float dt)
        {
            // A slot of CMD type only carries commands. It is removed from the map as soon as
            // CommandMgr reports none left for it.
            if (ThingType == g_emThingType.CMD)
            {
                //命令已全部完成的命令实物移除
                if (!CommandMgr.Instance.ThingHaveCommand(this))
                {
                    ThingMgr.Instance.RemoveThing(this);
                }
                return;
            }
            if (ParentArea != null)
            {
                // Other slots have no per-step logic of their own beyond their area's SpaceStep.
                ParentArea.SpaceStep(dt, this);
            }
        }

        public override string GetDebugLog()
        {
            return base.GetDebugLog() + string.Format("\nArea:{0} Index:{1} Cur:{2}", m_nAreaID, Index, m_nCurID);
        }
    }
}
