namespace ObnoVo.Fight
{
    /// <summary>
    /// Fight-fabao properties come before _FightFabaoEnd; MoveSpeed sits between the two end
    /// markers.
    /// </summary>
    public enum g_emFaBaoP
    {
        None,
    
        AttackPower,
        LingRecover,//回灵 
        MaxLing,//灵石储量 
        FlySpeed,
        RotSpeed,
        KnockBackAddition,//击退增离 
        KnockBackResistance,//击退离 
        Scale,//尺寸 
        TailLenght,//蓝色 
        AttackRate,//攻击频率
        _FightFabaoEnd,
        MoveSpeed,//移动速度（移动状态下）
        _FlyFabaoEnd,//飞行法宝不共享属性
        /// <summary>
        /// Suffer has the same value as AttackRate, so the two names denote one slot and compare
        /// equal.
        /// </summary>
        Suffer = AttackRate,//越小越好
        
    }
}
