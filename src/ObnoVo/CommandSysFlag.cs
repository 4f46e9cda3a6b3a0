/*
 * Command no npc can ever find, since CouldBeFind returns false. OnInit only sets Icon from an
 * optional first string argument.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandSysFlag : Command
    {
        public CommandSysFlag()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            return false;
        }

        protected override void OnInit(params object[] objs)
        {
            if (objs.Length > 0)
            {
                Icon = (string)objs[0];
            }
        }
    }
}
