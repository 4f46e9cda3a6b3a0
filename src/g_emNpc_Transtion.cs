/// <summary>
/// Holds only NullTransition, at -1, outside the zero-based range.
/// </summary>
public enum g_emNpc_Transtion
{
    NullTransition = -1,//不是转换，StateRelation的行列从0开始
}
