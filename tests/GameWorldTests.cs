using System.Linq;
using ObnoVo;
using Xunit;

public class GameWorldTests
{
    // A new game in the GameWorld scene, as the launcher starts it: the world is made, the disciples are put
    // on the map and each takes a job.
    [Fact]
    public void ANewGameHasItsDisciplesAtWork()
    {
        Game.Start("GameWorld");
        Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && ThingMgr.Instance.NpcList.Count > 0 ? "" : null, 3000);
        Game.RunUntil(() => ThingMgr.Instance.NpcList.All(n => n.JobEngine.CurJob != null) ? "" : null, 600);
        Assert.NotEmpty(ThingMgr.Instance.NpcList);
        foreach (Npc npc in ThingMgr.Instance.NpcList)
        {
            Assert.True(World.Instance.map.CheckKeyVaild(npc.Key));
            Assert.NotNull(npc.JobEngine.CurJob);
        }
    }
}
