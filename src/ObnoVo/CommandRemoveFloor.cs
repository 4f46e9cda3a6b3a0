/*
 * Floor-removal command that an NPC can take only when CheckPath with the Touch end mode finds a
 * path to the owner's grid and the base Command checks pass.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandRemoveFloor : Command
    {
        public CommandRemoveFloor():
            base()
        {
        }


        protected override bool CouldBeFind(Npc npc)
        {
            int k = npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.Touch);
            if (k == 0)
                return false;


            bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            return true;
                             
        }

    }

}
