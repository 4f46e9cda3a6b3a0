/*
 * Command that stores a place name taken from OnInit's first argument and saves it. Any npc can
 * find it, since CouldBeFind returns true without calling the base checks.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandGoMapExplore : Command
    {
        [JsonProperty]
        public string place;
        public CommandGoMapExplore()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            place = (string)objs[0];
        }

        protected override bool CouldBeFind(Npc npc)
        {
            return true;
        }
    }
}
