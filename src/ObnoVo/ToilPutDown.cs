/*
 * A toil step where the acting NPC puts down the item in its hand onto the ground, into a
 * building's bag, or into a space, then waits a short fixed time to finish. The target and the
 * bag's getting data are stored as IDs so they serialize. ThingMgr resolves them again on each
 * use.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Modifier;


namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilPutDown : ToilBase
    {
        [JsonProperty]
        private int Count;
        [JsonProperty]
        private int thingID;
        /// <summary>
        /// Index 0 holds the owning thing's ID and index 1 the getting-data ID; null means there is
        /// none.
        /// </summary>
        [JsonProperty]
        public int[] getdataID;
        public ToilPutDown()
        {

        }
        public ToilPutDown(int count = 0, Thing t = null, ThingsBag.GetingData gd = null)
        {
            Count = count;
            thingID = t.ID;
            gettingdata = gd;
        }
        /// <summary>
        /// Each read resolves both IDs again and returns null if the owning thing is gone.
        /// </summary>
        public ThingsBag.GetingData gettingdata
        {
            get
            {
                if (getdataID != null)
                {
                    Thing t = ThingMgr.Instance.FindThingByID(getdataID[0]);
                    if (t == null)
                        return null;
                    return t.Bag.GetGetingData(getdataID[1]);
                }
                return null;
            }
            set
            {
                if (value == null)
                    getdataID = null;
                else
                    getdataID = new int[2] { value.OwnerID, value.ID };
            }
        }
        public override string ToilAnimation
        {
            get
            {
                return "gain";
            }
        }

        /// <summary>
        /// A target that no longer exists is allowed, since entering then drops the item on the
        /// ground. Only an existing but invalid target, or invalid getting data, fails the check.
        /// </summary>
        protected override bool OnCheckCondition()
        {
            Thing realtarget = ThingMgr.Instance.FindThingByID(thingID);
            //检查取回的物品是否在有效
            if (realtarget != null && !realtarget.IsValid)
                return false;
            if (gettingdata != null && !gettingdata.IsVaild)
                return false;
            return true;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            Npc npc = GetActor();
            GException.G_LogProcessError(npc.ItemInHand != null);
            GException.G_LogProcessError(npc.ItemInHand.FreeCount >= Count);
            // A count of 0 means put down everything in hand, taken as FreeCount.
            if (Count == 0)
                Count = npc.ItemInHand.FreeCount;
            ItemThing drophand = npc.PutDownItem(Count);
            Thing realtarget = ThingMgr.Instance.FindThingByID(thingID);

            if (realtarget == null)
            {
                npc.map.DropItem(drophand, npc.Key);
                //地上
                return;
            }
            if (realtarget.ThingType == g_emThingType.Building)
            {
                ((BuildingThing)realtarget).Bag.AddItem(drophand, gettingdata);
            }
            if (realtarget.ThingType == g_emThingType.Space)
            {
                SpaceThing st = (SpaceThing)realtarget;
                // A space already holding a different kind of item refuses it, and the item falls
                // on the NPC's tile instead.
                if (st.CurThing != null && st.CurThing.def != drophand.def)
                {
                    npc.map.DropItem(drophand, npc.Key);
                    //如果不相等不放
                    return;
                }
                ((SpaceThing)realtarget).PutInThing(drophand);
            }

        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Finishes after 0.2 of keeptime; at keeptime 0.1 the progress is 0.5.
            SetProgress(unit.keeptime / 0.2f);
            if (unit.keeptime >= 0.2f)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }
        public override string GetDesc()
        {
            return "放下";
        }

    }
}
