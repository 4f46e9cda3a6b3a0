/*
 * Base for commands that others can watch. Seers saves the IDs of npcs that have seen the command,
 * and AddSeer records each npc once and calls OnSee only on that first sighting.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    //可被别人看到的命令
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandCanSeeBase : Command
    {
        public Npc Caster;

        [JsonProperty]
        public List<int> Seers = new List<int>();

        public CommandCanSeeBase()
        {

        }

        protected virtual void OnSee(Npc npc)
        {

        }

        public bool CheckSee(Npc npc)
        {
            return this.Seers.Contains(npc.ID);
        }

        public void AddSeer(Npc npc)
        {
            if (this.Seers.Contains(npc.ID))
            {
                return;
            }
            this.Seers.Add(npc.ID);
            OnSee(npc);
        }
    }
}
