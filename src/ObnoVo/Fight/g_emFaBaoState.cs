namespace ObnoVo.Fight
{
    public enum g_emFaBaoState
    {
        /// <summary>
        /// The millisecond durations noted below are comments; members are plain ordinals.
        /// </summary>
        None,//最开始是从物品栏进来的也是一个无效阙颜；
        Idle,//初始态势==悬浮态
        WaitAtk,//攻击前,840ms,待触发攻击
        Atk,//攻击看,240ms
        KnockBack,//击飞,360ms
        Move2Center,
        Back,//返回
    }
}
