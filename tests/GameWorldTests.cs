using System.Collections.Generic;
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
        GameWatch.Instance.NormalBegin = false; // as a process that starts in GameWorld has it, whatever the main menu's test set
        List<Npc> disciples = Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance != null && World.Instance.map.Things.GetPlayerActiveNpcs().Count > 0 ? new List<Npc>(World.Instance.map.Things.GetPlayerActiveNpcs()) : null, 3000);
        Assert.NotNull(disciples);
        Game.RunUntil(() => disciples.All(n => n.JobEngine.CurJob != null) ? "" : null, 600);
        foreach (Npc npc in disciples)
        {
            Assert.True(World.Instance.map.CheckKeyVaild(npc.Key));
            Assert.NotNull(npc.JobEngine.CurJob);
        }
    }
}
