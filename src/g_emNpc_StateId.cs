/// <summary>
/// NullID is -1, so Idle, the first real state, is 0.
/// </summary>
public enum g_emNpc_StateId
{
    NullID = -1,//不是状态，StateRelation的行列从0开始
    Idle,
}
