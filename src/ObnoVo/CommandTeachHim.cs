/*
 * Command about a student Npc saved by NpcID, with a string EId. OnInit and OnAfterLoad resolve
 * npc from the ID, and GridKey follows it. The command is removable once that reference is null or
 * invalid. CouldBeFind checks the finder first, then the student's life, validity and job, then a
 * touching path to GridKey.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandTeachHim : Command
    {
        [JsonProperty]
        public int NpcID;

        [JsonProperty]
        public string EId;

        private Npc npc;

        public CommandTeachHim()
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
            // objs[0] is the student's ID and objs[1] the EId string.
            this.EId = (string)objs[1];
        }

        protected override void OnFinished(bool did)
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            if (npc == null || !npc.IsValid)
            {
                return false;
            }

            // A finder flagged FLAG_BEPICK is refused before the student is looked up.
            if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_BEPICK))
            {
                return false;
            }


            var vNpc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
            if (vNpc == null || vNpc.IsDeath || vNpc.IsValid == false)
            {
                return false;
            }

            if (vNpc.JobEngine.CanInterruptJob() == false)
            {
                return false;
            }

            // GridKey is the student's current key while the reference is set, and otherwise the
            // base key.
            int vKey = npc.map.CheckPath(npc, this.GridKey, g_emPathEndMode.Touch);
            if (vKey <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
