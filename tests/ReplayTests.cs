using System.IO;
using System.Linq;
using ObnoVo;
using Xunit;

public class ReplayTests
{
    // A new game is recorded: the player's Cutoff order, given as the command list gives it (the Command mode,
    // then a click on a plant), comes back when its file is played: the same map, the order given at the same frame.
    // The build key (V) pressed before, with no building chosen yet, is recorded and played too.
    [Fact]
    public void AReplayGivesThePlayersOrderAgain()
    {
        Game.Start("GameWorld");
        GameWatch.Instance.NormalBegin = false;
        // Thirty frames pass first, so the game has settled before the order is given.
        Map map = Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance.FrameCount >= 30 ? World.Instance.map : null, 3000);
        int key = 0;
        // The search stops once the callback returns false, that is, at the first Grass within 8
        // grids.
        GridMgr.Inst.DoAroundKey(map.Things.GetPlayerActiveNpcs()[0].Key, 8, (i, k) =>
        {
            if (map.Things.GetThingAtGrid(k, g_emThingType.Plant)?.def.Name == "Grass") key = k;
            return key == 0;
        });
        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build);
        Wnd_GameMain.Instance.SelectCMD("Cutoff");
        UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(key), key, 0);
        int frame = World.Instance.FrameCount;
        Assert.NotNull(map.Things.GetThingAtGrid(key, g_emThingType.Plant).CheckCommandSingle("Cutoff"));

        // The newest replay file is the one this game has just recorded.
        string file = new DirectoryInfo(GFileUtil.LocateFile("/replay")).GetFiles("*.replay").OrderBy(f => f.LastWriteTimeUtc).Last().Name;
        GameWatch.Instance.ReplayFile = Path.GetFileNameWithoutExtension(file);
        try
        {
            Game.Start("GameWorld");
            // The game runs up to the frame on which the order was given. The assertions below
            // expect it to stop exactly on that frame.
            map = Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance.FrameCount >= frame ? World.Instance.map : null, 3000);
            Thing thing = map.Things.GetThingAtGrid(key, g_emThingType.Plant);
            Assert.Equal("Grass", thing?.def.Name);
            Assert.Equal(frame, World.Instance.FrameCount);
            // At that frame the order is not yet given again; it comes on the next frame.
            Assert.Null(thing.CheckCommandSingle("Cutoff"));
            Game.RunUntil(() => World.Instance.FrameCount > frame ? "" : null, 30);
            Assert.NotNull(thing.CheckCommandSingle("Cutoff"));
        }
        finally
        {
            // Cleared so that the next Game.Start begins a new game and does not play this file.
            GameWatch.Instance.ReplayFile = string.Empty;
        }
    }
}
