/// <summary>
/// 全局路径常量（相对数据目录）
/// </summary>
public static class GGlobal
{
    /// <summary>
    /// 弟子背景故事表所在目录
    /// </summary>
    public const string NPC_BackStories = "Settings/Npc/BackStories";

    /// <summary>
    /// 名字表，{0} 为名字池名
    /// </summary>
    public const string NPCNameFile = "Settings/Npc/Names/{0}.txt";
}
