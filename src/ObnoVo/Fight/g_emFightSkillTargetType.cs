namespace ObnoVo.Fight
{
    public enum g_emFightSkillTargetType
    {
        /// <summary>
        /// Target is 0, so an unset field means the fight target.
        /// </summary>
        Target,//就是战斗目标
        Self,//自己
        Thing,//选中物件
        AutoThing,//自动场景内物件
        Point,
        Area,
        AllNpc,//作用整个地图所有npc
    }
}
