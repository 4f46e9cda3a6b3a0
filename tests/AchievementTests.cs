using ObnoVo;
using Xunit;

public class AchievementTests
{
    // In a real-mode (HardCore) game an achievement counted by AddCount unlocks when its count is reached: with
    // 99 creatures killed in earlier games, the player's Hunting order on a rabbit makes the 100th kill, and
    // "杀生无数" (Kill_Count 100 in Achievement.txt) unlocks.
    [Fact]
    public void AKillCountAchievementUnlocksAtItsCount()
    {
        Map map = Colony.Running();
        AchievementMgr achievement = GameWatch.Instance.Achievement;
        // The mode is saved here and restored in finally, because later tests keep using the same
        // running world.
        g_emGameMode mode = World.Instance.GameMode;
        World.Instance.GameMode = g_emGameMode.HardCore;
        try
        {
            // Earlier counts and unlocks are cleared first, so the set count of 99 is the only
            // history the achievement sees.
            achievement.ClearAll();
            GlobleDataMgr.Instance.SetFloat("A_Kill_Count", 99);
            // Checking for a lock at 99 proves that the 100th kill, not an earlier state, unlocks
            // the achievement.
            Assert.False(achievement.IsUnLockAchievement(2055));
            Npc npc = map.Things.GetPlayerActiveNpcs()[0];
            Npc rabbit = ThingMgr.Instance.AddNpc("Rabbit", Colony.FreeKeys(map, npc.Key, 3)[2], map, ObnoVo.Fight.g_emFightCamp.None);
            Assert.NotNull(rabbit.AddCommandIfNotExist("Hunting", true));
            // The lambda gives null until the rabbit is dead, so the hunt keeps running until
            // then.
            Game.RunUntil(() => rabbit.IsDeath ? "" : null, 4000);
            Assert.True(rabbit.IsDeath);
            Assert.Equal(100, achievement.GetCount(g_emAchievementCountKind.Kill_Count));
            Assert.True(achievement.IsUnLockAchievement(2055));
        }
        finally
        {
            World.Instance.GameMode = mode;
            achievement.ClearAll();
        }
    }
}
