/*
 * Command about another Npc, saved by ID. It stays until that npc is gone, dead or invalid. It can
 * be found only while the npc's job can be interrupted and the npc can be reached. On finishing,
 * it clears the npc's WaitReceive flag and cancels the apprenticeship if the work was not done.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandReceiveApprentice : Command
    {

        [JsonProperty]
        public int NpcID;

        public CommandReceiveApprentice()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            this.NpcID = (objs[0] as Npc).ID;
        }

        protected override bool CheckRemoveAble()
        {
            var vNpc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
            if (vNpc == null || vNpc.IsDeath || vNpc.IsValid == false)
            {
                return true;
            }
            return false;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            var vNpc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
            if (vNpc == null || vNpc.IsDeath || vNpc.IsValid == false)
            {
                return false;
            }

            // A job that cannot be interrupted blocks finding but not removal, so the command can
            // be found again later.
            if (vNpc.JobEngine.CanInterruptJob() == false)
            {
                return false;
            }

            int vKey = npc.map.CheckPath(npc, vNpc.Key, g_emPathEndMode.Touch);
            if (vKey <= 0)
            {
                return false;
            }
            return true;
        }

        protected override void OnFinished(bool did)
        {
            var vNpc = ThingMgr.Instance.FindThingByID(this.NpcID) as Npc;
            if (vNpc != null)
            {
                vNpc.SubSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
                if (!did)
                {
                    // WaitReceive is cleared on every finish, but cancelling follows only an
                    // undone one.
                    vNpc.PropertyMgr.Practice.CancelApprentice();
                }
            }
        }
    }
}
