/// <summary>
/// 日志级别，从低到高；输出时只写不低于设定级别的日志
/// </summary>
public enum KLogLevel
{
    All,
    Debug,
    Info,
    Log,
    /// <summary>
    /// LOG and Error are aliases with the same values as Log and Err.
    /// </summary>
    LOG = Log,
    Default,
    Init,
    Area,
    Important,
    Warn,
    Err,
    Error = Err,
}
