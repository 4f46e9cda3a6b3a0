/*
 * Harvest job on the owner cell. It is findable when the npc has an on-position path to it (any
 * nonzero result) and the base rules pass.
 */
namespace ObnoVo
{
    /// <summary>
    /// 收获
    /// </summary>
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandHarvest : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
           

            int ret = npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.OnPos, false);
            if (ret == 0) return false;

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            return true;
        }
    }
}
