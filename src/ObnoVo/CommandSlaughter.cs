/*
 * Command with no state of its own. CouldBeFind first requires the finder to have a touching path
 * to the owner's grid key, rejecting only a result of 0, and then applies the base checks.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandSlaughter : Command
    {
        public CommandSlaughter()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            int vKey = npc.world.map.CheckPath(npc, this.OwnerThing.Key, g_emPathEndMode.Touch);
            if (vKey == 0)
            {
                return false;
            }
            bool vret = base.CouldBeFind(npc);
            if (vret == false)
            {
                return false;
            }
            return true;
        }
        protected override void OnInit(params object[] objs)
        {
        }
    }
}
