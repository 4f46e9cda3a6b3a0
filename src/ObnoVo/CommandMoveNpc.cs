/*
 * Stores a target grid key from the first init argument and exposes it as GridKey. An NPC can take
 * the command when CheckPath finds a path to the owner's grid and the base checks pass.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandMoveNpc : Command
    {
        [JsonProperty]
        public int Target;
        public override int GridKey { get { return Target; } }
        public CommandMoveNpc() :
            base()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {

            int k = npc.world.map.CheckPath(npc,OwnerThing.Key);
            if (k == 0)
                return false;

              
          bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            return true;
        }

        protected override void OnInit(params object[] objs)
        {
            Target = (int)objs[0];
        }

    }

}
