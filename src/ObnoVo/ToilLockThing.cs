/*
 * Reserves or releases a count of a thing's lock for the acting npc, and completes on entry.
 * Locking also registers a job-finish handler that frees every lock the actor holds on the thing,
 * so the reservation ends with the job. After a load, that handler is added again for toils that
 * were running or had succeeded. For a space thing with no locked definition yet, the first lock
 * also fixes that definition and resizes the lock's total count.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo {

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilLockThing : ToilBase {
        [JsonProperty]
        int thingID;
        [JsonProperty]
        int Count;
        [JsonProperty]
        bool Unlock;

        /// <summary>
        /// Used only for space things, where it is cast to ThingDef on the first lock.
        /// </summary>
        [JsonProperty]
        object Param;

        public ToilLockThing() { }

        /// <summary>
        /// A count of 0 means every unit free at construction time, for example 7 when FreeCount is
        /// 7.
        /// </summary>
        public ToilLockThing(Thing item, int count = 0, bool unlock = false, object param = null) {
            thingID = item.ID;
            Count = count;
            if (Count == 0) {
                Count = item.Lock.FreeCount;
            }
            Unlock = unlock;
            Param = param;
        }

        /// <summary>
        /// Same as the other constructor, but the thing is found by ID. When count is 0, the found
        /// thing is dereferenced, so the ID must resolve.
        /// </summary>
        public ToilLockThing(int itemID, int count, bool unlock = false, object param = null) {
            thingID = itemID;
            var item = ThingMgr.Instance.FindThingByID(thingID);
            Count = count;
            if (Count == 0) {
                Count = item.Lock.FreeCount;
            }
            Unlock = unlock;
            Param = param;
        }

        public override bool AlwaysSave {
            get {
                return true;
            }
        }

        /// <summary>
        /// Event handlers are not saved, so the release-on-finish handler is re-registered for a
        /// lock toil that was active or done.
        /// </summary>
        protected override void OnAfterLoad(SaveLoad.SL_Toil data) {
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded) {
                if (!Unlock) {
                    var mthing = ThingMgr.Instance.FindThingByID(thingID);
                    if (mthing != null) {
                        Job.EventJobFinish += (job, state) => {
                            mthing.Lock.UnLockAllByOwner(GetActor());
                        };
                    }
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit) {
            var thing = ThingMgr.Instance.FindThingByID(thingID);
            // A thing that no longer exists fails the toil instead of locking.
            if (thing == null) {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }

            if (Unlock) {
                thing.Lock.UnLock(GetActor(), Count);
            } else {
                thing.Lock.Lock(GetActor(), Count);

                if (thing.ThingType == g_emThingType.Space) {
                    var spaceThing = (SpaceThing)thing;
                    // The total becomes the smaller of the two max stacks. For example, a space
                    // with MaxStack 100 locked for a def with MaxStack 20 gets 20.
                    if(spaceThing.LockThingDef == null) {
                        spaceThing.LockThingDef = (ThingDef)Param;
                        spaceThing.Lock.ChangeTotalCount(Mathf.Min(spaceThing.def.MaxStack, spaceThing.LockThingDef.MaxStack), true);
                    }
                }

                // UnLockAllByOwner frees all units this actor holds on the thing, whatever the
                // job's outcome.
                Job.EventJobFinish += (job, state) => {
                    thing.Lock.UnLockAllByOwner(GetActor());
                };
            }
            unit.IsFinished = true;
            m_bDid = true;
        }
    }
}
