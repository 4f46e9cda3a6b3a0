namespace ObnoVo.Fight
{
    /// <summary>
    /// 法宝攻击目标类
    /// </summary>
    public interface IFaBaoTarget
    {
        /// <summary>
        /// 目标唯一标识
        /// </summary>
        int FB_Key { get; }
        /// <summary>
        /// id，比如npcUID
        /// </summary>
        int FB_ID { get; }
        UnityEngine.Vector3 FB_TargetPos { get; }
        float FB_TargetHeight { get; }
        float FB_TargetAng { get; }
        g_emFaBaoTargetType FB_Type { get; }
        /// <summary>
        /// The only settable member; implementers must store a writable lock count, unlike the
        /// read-only position, height and angle.
        /// </summary>
        int FB_LockCount { get; set; }
        /// <summary>
        /// 是否有效目标，
        /// </summary>
        /// <param name="from"></param>
        /// <param name="checkmod">false的话 代表一定是法宝攻击目标，而非战斗单位目标</param>
        /// <returns></returns>
        bool FB_IsVaild(Npc from,bool checkmod=true);
        bool FB_BeHit(FabaoBase fabao);
        
    }
}
