/*
 * Hunting job. It needs a nonzero touch path to the owner and the base rules. OnInit is overridden
 * empty, so the base OnInit does not run for this command.
 */
namespace ObnoVo
{
    /// <summary>
    /// 狩猎
    /// </summary>
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandHunting : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            int ret = npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.Touch, false);
            if (ret == 0) return false;

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            return true;
        }

        protected override void OnInit(params object[] objs)
        {
        }
    }
}
