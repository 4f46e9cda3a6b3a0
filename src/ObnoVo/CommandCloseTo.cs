/*
 * Approach job. OnInit records the target's id. At search time the target is looked up again, the
 * npc needs a touch path to it, and the target thing is placed in WorkParam0.
 */
namespace ObnoVo
{
    /// <summary>
    /// 接近目标物体
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandCloseTo : Command
    {
        /// <summary>
        /// Without JsonProperty, this id is not written by the opt-in serializer.
        /// </summary>
        private int targetID;

        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
            targetID = (objs[0] as Thing).ID;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            Thing thing = ThingMgr.Instance.FindThingByID(targetID);
            if (thing == null) return false ;
            if (npc.map.CheckPath(npc, thing.Key, g_emPathEndMode.Touch,false) == 0)
            {
                return false;
            }

            bool b = base.CouldBeFind(npc);
            if (!b) return false;
            WorkParam0 = thing;
            return true;
        }

    }
}
