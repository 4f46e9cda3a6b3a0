/*
 * Runs one hauling trip for a worker: it picks up an item and delivers it either to a storage
 * space or into a building, optionally bundling extra stacks into the same trip. OnInit resolves
 * the item, the target and an optional bag request from the command. OnPreStart fixes the carry
 * count and gathers the extra stacks: for spaces it takes them from other matching carry commands,
 * for buildings from a list of extra item IDs. GetToilList turns those counts into an ordered
 * sequence of locks, walks, pickups and a final put-down. LockCommand, UnLockCommand and
 * OnLeaveJob keep the locks and finish counts of the main and extra commands in step with the same
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCarry : JobBase
    {
        /// <summary>
        /// Bag request this trip delivers into, if any. It is not a JSON property, so OnGetSaveData
        /// writes it as owner and request IDs and OnAfterLoad looks it up again.
        /// </summary>
        public ThingsBag.GetingData getdata { get; private set; }
        [JsonProperty]
        int m_nCarrycount = 0;
        [JsonProperty]
        int m_nTolCarrycount = 0;
        [JsonProperty]
        public bool unlock;
        [JsonProperty]
        public List<JobCarryMoreCarry> MoreCarry = new List<JobCarryMoreCarry>();

        /// <summary>
        /// Passed to every ToilPickUp; stays at zero unless OnPreStart finds a multi-part or
        /// virtual building target that is not yet usable or complete.
        /// </summary>
        int moretry = 0;
        /// <summary>
        /// IDs of extra items read from the command's _WP3 value; only consulted when the target is
        /// a building.
        /// </summary>
        List<int> m_lisMoreItem = null;

        /// <summary>
        /// Item, Space and Building exist only at runtime and are rebuilt by OnInit; at most one of
        /// Space and Building is set.
        /// </summary>
        ItemThing Item = null;
        SpaceThing Space = null;
        BuildingThing Building = null;
        /// <summary>
        /// Writes nothing when there is no bag request.
        /// </summary>
        protected override void OnGetSaveData(SL_Job data)
        {
            if (getdata != null)
            {
                data.nP1 = getdata.OwnerID;
                data.nP2 = getdata.ID;
            }
        }
        protected override void OnAfterLoad(SL_Job data)
        {
            // A positive owner ID marks a saved request. A missing owner is logged and getdata
            // stays null, so OnCheckFaildCondition then treats the job as having no request.
            if (data.nP1 > 0)
            {
                Thing result = ThingMgr.Instance.FindThingByID(data.nP1);
                if (result == null)
                {
                    KLog.Err("JobCarry Error!");
                    return;
                }

                getdata = result.Bag.GetGetingData(data.nP2);
            }
        }

        protected override void OnInit(params object[] objs)
        {
            // Clears every field first so no value from an earlier initialisation of this instance
            // survives.
            unlock = false;
            m_nCarrycount = 0;
            m_nTolCarrycount = 0;
            MoreCarry = new List<JobCarryMoreCarry>();
            getdata = null;
            moretry = 0;
            m_lisMoreItem = null;
            Item = null;
            Space = null;
            Building = null;

            // The item to move is the command's owner, or WorkParam2 when the owner is not an
            // item.
            Item = CMD.OwnerThing as ItemThing;
            if (Item == null)
            {
                Item = CMD.WorkParam2 as ItemThing;
            }

            G_Assert(Item != null);
            Thing gettarget = CMD.WorkParam1 as Thing;


            // An optional first argument supplies the bag request this delivery fills.
            if (objs.Length > 0)
            {
                getdata = objs[0] as ThingsBag.GetingData;
            }
            if (CMD._WP3 != null)
            {
                m_lisMoreItem = CMD._WP3.GetOtherValue<List<int>>();
            }

            // Only space and building targets are recognised. Any other type leaves both fields
            // null, and GetToilList then adds no destination toils.
            if (gettarget.ThingType == g_emThingType.Space)
            {
                Space = gettarget as SpaceThing;

            }
            else if (gettarget.ThingType == g_emThingType.Building)
            {
                Building = gettarget as BuildingThing;
            }

        }
        protected override void OnPreStart(Npc npc)
        {
            CommandCarry CarryCmd = CMD as CommandCarry;
            // The carry count is the smallest of stack size, worker capacity, the item's free
            // units, the command's remaining units and the space's free room, with 9999 used when
            // the target is not a space. For example, stack 50, capacity 30, item free 20, command
            // free 40 and space free 100 give 20.
            m_nCarrycount = Mathf.Min(Item.def.MaxStack, Worker.GetCarryCount(Item.def), Item.FreeCount, CarryCmd.FreeCount, Space != null ? Space.Lock.FreeCount : 9999);
            m_nTolCarrycount = m_nCarrycount;
            Thing gettarget = CMD.WorkParam1 as Thing;
            if (gettarget.ThingType == g_emThingType.Space)
            {
                // Room left for extra stacks after the main pickup, limited by space room, worker
                // capacity and stack size. With the numbers above this is min(80, 10, 30) = 10.
                int maxCount = Mathf.Min((Space.Lock.FreeCount - m_nCarrycount), Worker.GetCarryCount(Item.def) - m_nCarrycount, Item.def.MaxStack - m_nCarrycount);
                // Extra stacks are only gathered when there is room and the main item has neither
                // LingPower nor YouPower.
                if (maxCount > 0 && Item.LingPower <= 0 && Item.YouPower <= 0)
                {
                    // A candidate must be another Carry command for the same item definition whose
                    // target is a space or unset, and whose item has no LingPower or YouPower.
                    List<Command> cLisCmd = CommandMgr.Instance.FindCommandList("Carry", CMD.OwnerThing.Key, 5, npc, 5, (Command cmd) =>
                    {
                        if (cmd == CMD)
                        {
                            return false;
                        }
                        CommandCarry C = cmd as CommandCarry;
                        Thing target = C.WorkParam1 as Thing;
                        ItemThing item = C.OwnerThing as ItemThing;
                        if ((target != null && target.ThingType != g_emThingType.Space) || (C.OwnerThing.def != CarryCmd.OwnerThing.def || item.LingPower > 0 || item.YouPower > 0))
                        {
                            return false;
                        }
                        return true;
                    }, true);
                    if (cLisCmd != null)
                    {
                        // Each extra takes as much of the remaining room as its command and item
                        // allow. With 10 room, a first command with 6 free takes 6 and a second
                        // takes the last 4, which makes the total 30 and ends the loop.
                        for (int a = 0; a < cLisCmd.Count; a++)
                        {
                            CommandCarry c = (CommandCarry)cLisCmd[a];
                            if (c == null)
                            {
                                break;
                            }
                            ItemThing item = c.OwnerThing as ItemThing;
                            int count = Mathf.Min(c.FreeCount, maxCount, item.FreeCount,Item.def.MaxStack);
                            MoreCarry.Add(new JobCarryMoreCarry()
                            {
                                cmd = c,
                                count = count
                            });
                            maxCount -= count;
                            m_nTolCarrycount += count;
                            if (maxCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            if (gettarget.ThingType == g_emThingType.Building)
            {
                // For building targets, extra stacks come from the item IDs the command carried
                // rather than from other commands, and are recorded by item ID only.
                if (m_lisMoreItem != null)
                {
                    CommandBagBegItem begcmd = CarryCmd as CommandBagBegItem;
                    // Room is bounded by what the bag request still needs beyond the main count,
                    // by worker capacity and by stack size.
                    int maxCount = Mathf.Min(begcmd.FreeCount - m_nCarrycount, Worker.GetCarryCount(Item.def) - m_nCarrycount, Item.def.MaxStack - m_nCarrycount);
                    if (maxCount > 0)
                    {
                        for (int a = 0; a < m_lisMoreItem.Count; a++)
                        {
                            ItemThing citem = ThingMgr.Instance.FindThingByID(m_lisMoreItem[a]) as ItemThing;
                            // A missing extra item interrupts the whole job instead of carrying a
                            // partial list.
                            if (citem == null || Item == null)
                            {
                                KLog.Err("citem == null || Item == null");
                                InterruptJob("Error");
                                return;
                            }

                            int count = Mathf.Min(maxCount, citem.FreeCount,Item.def.MaxStack);
                            MoreCarry.Add(new JobCarryMoreCarry()
                            {
                                itemID = citem.ID,
                                count = count
                            });
                            maxCount -= count;
                            m_nTolCarrycount += count;
                            if (maxCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
                
                // For a multi-part or virtual building still under construction, moretry becomes
                // the larger of half a stack and five times the carry count. For example, stack 50
                // and count 20 give max(25, 100) = 100.
                if (gettarget.def.Building.BuildMode != BuildingData.emBuildMode.Single || gettarget.def.Building.IsVirtualBuilding > 0 )
                {
                    BuildingThing mBuilding = (BuildingThing)gettarget;
                    if (mBuilding.BuildingState != g_emBuildingState.Usable && mBuilding.BuildingState != g_emBuildingState.Complete)
                    {
                        moretry = Mathf.Max(Item.def.MaxStack / 2, m_nCarrycount * 5);
                    }
                }
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            // Returns true while the target exists and is valid and any bag request is still
            // valid.
            return (CMD.WorkParam1 as Thing) != null && (CMD.WorkParam1 as Thing).IsValid && (getdata == null || getdata.IsVaild);
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Registers the worker on every borrowed command; OnLeaveJob and _UnlockMore remove it
            // again.
            for (int a = 0; a < MoreCarry.Count; a++)
            {
                if (MoreCarry[a].cmd != null)
                {
                    MoreCarry[a].cmd.AddWorkOn(Worker);
                }
            }
        }
        protected override List<ToilBase> GetToilList()
        {
            // All first-stage locks (flag false) are queued before any movement, so the item, the
            // space and every extra stack are reserved before the walk starts. Each lock is
            // repeated with the flag true once the worker reaches that thing.
            List<ToilBase> list = new List<ToilBase>();
            
            list.Add(new ToilLockThing(Item, m_nCarrycount, false));

            if (Space != null)
            {
                // The space is reserved for the full total, extras included, for the item's
                // definition.
                list.Add(new ToilLockThing(Space, m_nTolCarrycount, false, Item.def));
            }

            //运送材料
            for (int a = 0; a < MoreCarry.Count; a++)
            {
                // Borrowed entries are identified through their command's owner; building extras
                // use the stored item ID.
                int ID = MoreCarry[a].itemID;
                if (MoreCarry[a].cmd != null)
                {
                    ID = MoreCarry[a].cmd.OwnerThing.ID;
                }
                list.Add(new ToilLockThing(ID, MoreCarry[a].count, false));
            }

            list.Add(ToilGoto.GotoGrid(Item.Key, g_emPathEndMode.Touch));
            list.Add(new ToilLockThing(Item, m_nCarrycount, true));
            Thing gettarget = CMD.WorkParam1 as Thing;
            // Space targets release the main command's count just before pickup through the
            // UnlockMain toil; building targets add no such toil.
            if (gettarget.ThingType != g_emThingType.Building)
            {
                list.Add(new ToilDo("_UnlockMain") { P1 = ExParam.Create(m_nCarrycount) }.SetFlag("UnlockMain"));
            }
            // The last argument is false for bag-request commands and true otherwise; the extra
            // pickups below always pass false.
            list.Add(new ToilPickUp(Item, m_nCarrycount, moretry, false, !(CMD is CommandBagBegItem)).SetFlag("PickUp"));

            // Extra stacks are visited in list order after the main pickup, and each borrowed
            // command is released by _UnlockMore before its stack is picked up.
            for (int a = 0; a < MoreCarry.Count; a++)
            {
                int ID = MoreCarry[a].itemID;
                if (MoreCarry[a].cmd != null)
                {
                    ID = MoreCarry[a].cmd.OwnerThing.ID;
                }
                ItemThing citem = ThingMgr.Instance.FindThingByID(ID) as ItemThing;
                list.Add(ToilGoto.GotoGrid(citem.Key, g_emPathEndMode.Touch, null));
                list.Add(new ToilLockThing(ID, MoreCarry[a].count, true));
                list.Add(new ToilDo("_UnlockMore") { P1 = ExParam.Create(a) });
                list.Add(new ToilPickUp(citem, MoreCarry[a].count, moretry, false, false));
            }

            // The put-down always uses the total count. A space is entered onto its grid; a
            // building is only touched and is given the bag request.
            if (Space != null)
            {
                list.Add(ToilGoto.GotoGrid(Space.Key, g_emPathEndMode.OnPos));
                list.Add(new ToilLockThing(Space, m_nTolCarrycount, true));
                list.Add(new ToilPutDown((int)m_nTolCarrycount, Space, null));
            }
            else if (Building != null)
            {
                list.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch));
                list.Add(new ToilPutDown((int)m_nTolCarrycount, Building, getdata));
            }

            return list;
        }
        public static void _UnlockMain(ToilDo data, bool did)
        {
            // Releases the count stored in P1 on the owner thing's command lock.
            data.Job.CMD.OwnerThing.CMDLock.UnLock(data.npc, data.P1.Get<int>());
        }
        public static void _UnlockMore(ToilDo data, bool did)
        {
            // Finds the borrowed entry by the index saved in P1 and releases its command. Setting
            // cmd to null also zeroes its saved ID, so later lock, unlock and finish passes skip
            // this entry.
            JobCarry job = (data.Job as JobCarry);
            JobCarryMoreCarry carry = job.MoreCarry[data.P1.Get<int>()];
            if (carry.cmd != null)
            {
                carry.cmd.UnLock(data.npc, carry.count);
                carry.cmd.RemoveWorkOn(data.npc);
                carry.cmd = null;
            }
        }

        /// <summary>
        /// One extra stack: either a borrowed carry command or, for building targets, a plain item
        /// ID, together with the count to take.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class JobCarryMoreCarry
        {
            /// <summary>
            /// The command object is not serialized, but cmdID is, and the getter resolves it
            /// lazily from CommandMgr after a load.
            /// </summary>
            Command _cmd = null;
            [JsonProperty]
            public int count = 0;
            [JsonProperty]
            public int itemID = 0;
            [JsonProperty]
            int cmdID = 0;
            public Command cmd
            {
                get
                {
                    // A zero cmdID means no command, so entries that hold only an item ID never
                    // query CommandMgr.
                    if(_cmd ==null && cmdID != 0)
                    {
                        _cmd = CommandMgr.Instance.FindCommandByID(cmdID);
                    }
                    return _cmd;
                }
                set
                {
                    if (value == null)
                    {
                        cmdID = 0;
                        _cmd = null;
                    }
                    else
                    {
                        _cmd = value;
                        cmdID = _cmd.ID;
                    }
                }
            }
        }


        protected override void LockCommand()
        {
            // Building targets lock the main command for the total because their extras have no
            // commands of their own. Space targets lock only the main count, since each borrowed
            // command is locked for its own share below.
            if (CMD != null)
            {
                Thing gettarget = CMD.WorkParam1 as Thing;
                if (gettarget.ThingType == g_emThingType.Building)
                {
                    CMD.Lock(Worker, m_nTolCarrycount);
                }
                else
                {
                    CMD.Lock(Worker,m_nCarrycount);
                }

                // Bag-request commands also raise BagBegUpdate for their owner after locking.
                if (CMD is CommandBagBegItem)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, CMD.OwnerThing);
                }
            }

            for (int a = 0; a < MoreCarry.Count; a++)
            {
                if (MoreCarry[a].cmd != null)
                {
                    MoreCarry[a].cmd.Lock(Worker, MoreCarry[a].count);
                }
            }
        }

        protected override void UnLockCommand()
        {
            if (CMD != null)
            {
                Thing gettarget = CMD.WorkParam1 as Thing;
                if (gettarget.ThingType == g_emThingType.Building)
                {
                    // The amounts mirror LockCommand; only the release path changes once
                    // UnlockMain has succeeded.
                    if (unlock)
                    {
                        CMD.m_cLock.UnLock(Worker, m_nTolCarrycount);
                    }
                    else
                    {
                        CMD.UnLock(Worker, m_nTolCarrycount);
                    }
                }
                else
                {
                    if (unlock)
                    {
                        CMD.m_cLock.UnLock(Worker,m_nCarrycount);
                    }
                    else
                    {
                        CMD.UnLock(Worker, m_nCarrycount);
                    }
                }
            }

            for (int a = 0; a < MoreCarry.Count; a++)
            {
                if (MoreCarry[a].cmd != null)
                {
                    MoreCarry[a].cmd.UnLock(Worker, MoreCarry[a].count);
                }
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state == g_emJobToilState.Succeeded)
            {
                // A successful main pickup clears NeedCMD.
                if (toil.Flag == "PickUp")
                {
                    NeedCMD = false;
                }

                if (toil.Flag == "UnlockMain")
                {
                    unlock = true;
                }

            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            for (int a = 0; a < MoreCarry.Count; a++)
            {
                if (MoreCarry[a].cmd != null)
                {
                    MoreCarry[a].cmd.RemoveWorkOn(Worker);
                }
            }
            // On success, space trips finish the main command with its own count and each
            // still-held borrowed command with its share. Building trips finish the main command
            // with the total and empty the worker's hands.
            if (Did && CMD != null)
            {
                Thing gettarget = CMD.WorkParam1 as Thing;
                if (gettarget.ThingType == g_emThingType.Space)
                {
                    CommandCarry carrycmd = CMD as CommandCarry;
                    carrycmd.FinishCount(m_nCarrycount);
                    for (int a = 0; a < MoreCarry.Count; a++)
                    {
                        if (MoreCarry[a].cmd != null)
                        {
                            CommandCarry more = (CommandCarry)MoreCarry[a].cmd;
                            more.FinishCount(MoreCarry[a].count);
                        }
                    }
                }

                if (gettarget.ThingType == g_emThingType.Building)
                {
                    CommandCarry carrycmd = CMD as CommandCarry;
                    carrycmd.FinishCount(m_nTolCarrycount);
                    Worker.ClearHand();
                }
            }

            // On failure, a bag request drops its item reference and WorkParam2 is cleared, so the
            // command no longer names that item.
            if(!Did && getdata != null)
            {
                CMD.WorkParam2 = null;
                getdata.ClearRealItem();
            }
        }
    }
}
