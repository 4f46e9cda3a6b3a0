/*
 * Command aimed at one Npc by ID. OnInit stores the Npc and its ID, and OnAfterLoad restores the
 * reference. Both the removal test and the find test look the thing up again by NpcID rather than
 * relying on the held reference.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 点化万象命令
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandBuildBody : Command
    {

        [JsonProperty]
        public int NpcID;

        [JsonProperty]
        public string PartName;

        public Npc npc;

        public CommandBuildBody()
        {
        }

        protected override bool CheckRemoveAble()
        {
            var vThing = ThingMgr.Instance.FindThingByID(this.NpcID);
            // A missing or invalid target makes the command removable; CouldBeFind refuses it with
            // the same test.
            if (vThing == null || vThing.IsValid == false)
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
            this.npc = (Npc)objs[0];

            this.NpcID = this.npc.ID;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            var vThing = ThingMgr.Instance.FindThingByID(this.NpcID);
            if (vThing == null || vThing.IsValid == false)
            {
                return false;
            }
            // The finder must then have a touching path to the target's current grid key, and zero
            // or below rejects.
            int vKey = npc.map.CheckPath(npc, vThing.Key, g_emPathEndMode.Touch);
            if (vKey <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
