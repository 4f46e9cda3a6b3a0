/// <summary>
/// Error codes: None means no error, LoadFail a failed save load.
/// </summary>
public enum g_emGameError
{
    None,
    LoadFail,//读档失败
}
