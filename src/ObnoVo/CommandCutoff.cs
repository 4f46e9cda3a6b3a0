/*
 * Cutting job on the owner. An npc needs a touch path to it and the base check. The carry flag
 * given at init is handed to the worker in WorkParam1.
 */
namespace ObnoVo
{
    /// <summary>
    /// 砍伐
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandCutoff : Command
    {
        [Newtonsoft.Json.JsonProperty]
        private bool carry;

        protected override bool CouldBeFind(Npc npc)
        {
            int ret = npc.world.map.CheckPath(npc, OwnerThing.Key,g_emPathEndMode.Touch, false);
            if (ret == 0)
            {
                return false;
            }

            bool b = base.CouldBeFind(npc);
            if (!b)
            {
                return false;
            }

            WorkParam1 = carry;

            return true;
        }

        protected override void OnInit(params object[] objs)
        {
            if (objs.Length > 0)
            {
                // The flag is optional and stays false without an argument. It is saved with the
                // command.
                carry = (bool)objs[0];
            }
        }
    }
}
