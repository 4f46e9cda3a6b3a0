namespace ObnoVo
{
    /// <summary>
    /// 可以持有锁定的单位（实物、命令），以ID记录
    /// </summary>
    public interface ILockUnit
    {
        /// <summary>
        /// Locks are recorded against this ID, not against the object itself.
        /// </summary>
        int ID { get; }
    }
}
