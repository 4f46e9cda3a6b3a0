/*
 * Links an owner building or item to a target thing through MoveToID. An NPC can take it only when
 * the owner is reachable and the target is a valid BuildingThing it can also reach. A building
 * owner must also have no workers and no lock. Once the target no longer exists or is invalid, the
 * command counts as removable. On finishing, the target thing is removed and a building owner
 * calls QuitWaitMove.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandMoveBuilding : Command
    {
        [JsonProperty]
        public int MoveToID;
        public CommandMoveBuilding() :
            base()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            if (OwnerThing.ThingType == g_emThingType.Building)
            {
                BuildingThing bt = OwnerThing as BuildingThing;

                if (bt.WorkerCount > 0 || bt.Lock.IsLocked)
                    return false;

                if (bt.GetWalkAbleTouchGrid(npc.Key) == 0)
                    return false;
            }

            if (OwnerThing.ThingType == g_emThingType.Item)
            {
                if (npc.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.Touch, false, true) <= 0)
                    return false;
            }


            BuildingThing target = ThingMgr.Instance.FindThingByID(MoveToID) as BuildingThing;
            if (target == null || !target.IsValid || target.GetWalkAbleTouchGrid(npc.Key) == 0)
                return false;

            return base.CouldBeFind(npc);
        }

        protected override void OnInit(params object[] objs)
        {
            // The first init argument must be a boxed int, or the cast throws.
            MoveToID = (int)objs[0];
            base.OnInit(objs);
        }


        protected override bool CheckRemoveAble()
        {
            Thing tMove = ThingMgr.Instance.FindThingByID(MoveToID);
            if (tMove == null || !tMove.IsValid)
                return true;

            return false;
        }

        /// <summary>
        /// Runs the removal and QuitWaitMove only when the target thing can still be found.
        /// </summary>
        protected override void OnFinished(bool did)
        {
            Thing tMove = ThingMgr.Instance.FindThingByID(MoveToID);

            if (tMove != null)
            {
                ThingMgr.Instance.RemoveThing(tMove);
                if (OwnerThing.ThingType == g_emThingType.Building)
                    (OwnerThing as BuildingThing).QuitWaitMove();
            }

        }
    }

}
