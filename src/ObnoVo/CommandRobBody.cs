/*
 * Command on an Npc given by ID. OnInit and OnAfterLoad both resolve npc from NpcID, and GridKey
 * follows that npc's position. The command becomes removable once the npc is null or invalid, and
 * CouldBeFind needs a touching path to it.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandRobBody : Command
    {
        [JsonProperty]
        public int NpcID;

        private Npc npc;

        public CommandRobBody()
        {
        }

        public override int GridKey
        {
            get
            {
                if (npc != null)
                {
                    return npc.Key;
                }
                return base.GridKey;
            }
        }

        protected override bool CheckRemoveAble()
        {
            if (npc == null || !npc.IsValid)
            {
                return true;
            }

            return false;
        }

        public override void OnAfterLoad()
        {
            this.npc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
        }

        protected override void OnInit(params object[] objs)
        {
            this.NpcID = (int)objs[0];
            this.npc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
        }

        /// <summary>
        /// The parameter npc is the finder and this.npc is the target; the path runs from the
        /// finder to the target's key.
        /// </summary>
        protected override bool CouldBeFind(Npc npc)
        {
            if (this.npc == null || this.npc.IsValid == false)
            {
                return false;
            }

            int vKey = npc.map.CheckPath(npc,this.npc.Key, g_emPathEndMode.Touch);
            if(vKey <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
