/*
 * This command is findable only when the base rules pass and the searching npc's health state is
 * Normal.
 */
namespace ObnoVo
{
    /// <summary>
    /// 我是魔物
    /// </summary>
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandIamDemon : Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            bool b = base.CouldBeFind(npc);
            //没有对自己下达指令
            if (!b) return false;
            //没有精神污染
            if (npc.HealthState != g_emNpcHealthState.Normal)
            {
                return false;
            }
            return true;
        }
    }
}
