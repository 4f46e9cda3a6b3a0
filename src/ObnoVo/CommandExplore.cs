/*
 * Exploration is findable when the base rules pass and none of the searching npc's food, water or
 * rest need levels has reached 3. The base check runs first.
 */
namespace ObnoVo
{
    /// <summary>
    /// 探索
    /// </summary>
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandExplore : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            // 如果食物水分睡眠需求太多，那么不进行探索
            if (npc.Needs.GetNeedLevel(g_emNeedType.Food) >= 3) return false;

            if (npc.Needs.GetNeedLevel(g_emNeedType.Water) >= 3) return false;

            if (npc.Needs.GetNeedLevel(g_emNeedType.Rest) >= 3) return false;

            return true;
        }
    }
}
