using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using ObnoVo.UI.InGame;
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
        // A copy of the list is taken, so later changes to the active disciples do not change
        // which ones are checked.
        List<Npc> disciples = Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance != null && World.Instance.map.Things.GetPlayerActiveNpcs().Count > 0 ? new List<Npc>(World.Instance.map.Things.GetPlayerActiveNpcs()) : null, 3000);
        Assert.NotNull(disciples);
        // This wait asserts nothing itself; the loop below asserts each disciple.
        Game.RunUntil(() => disciples.All(n => n.JobEngine.CurJob != null) ? "" : null, 600);
        foreach (Npc npc in disciples)
        {
            Assert.True(World.Instance.map.CheckKeyVaild(npc.Key));
            Assert.NotNull(npc.JobEngine.CurJob);
        }
    }

    // Teach mode, as the main menu's teach button starts it: the GameWorld scene loads the teach save and the
    // teacher's first lesson is shown in the teach window; closed, its mask points at the 砍伐 order, and the
    // second lesson waits until the player has given that order on a tree. Frames run without the launcher's
    // closing of the windows that wait for the player: here the player answers them.
    [Fact]
    public void TeachModeLoadsItsSaveAndTeaches()
    {
        Game.Start("GameWorld");
        GameWatch.Instance.NormalBegin = true;
        // Reset to null in finally, so a later Game.Start does not load the teach save.
        GameWatch.Instance.LoadFile = ".Teach.";
        try
        {
            // Engine.Frame rather than Launcher.Frame, so the teach windows stay open until the
            // test answers them.
            Wnd_Teach teach = Game.RunUntil(() => Game.FindWindow<Wnd_Teach>(w => true), 600, UnityEngine.Engine.Frame);
            Assert.NotNull(teach);
            Assert.Equal(UILogicMgr.Instance.GetTeacherData(20001), ((UI_WindowTeach)teach.contentPane).title);
            Assert.Equal(g_emGameError.None, GameWatch.Instance.Error);
            Assert.True(GameMain.Instance.TeachMode);
            Assert.Equal(96, World.Instance.map.Size);
            Assert.NotEmpty(World.Instance.map.Things.GetPlayerActiveNpcs());
            ((UI_WindowTeach)teach.contentPane).m_n93.FireClick(false);
            Assert.NotNull(Game.RunUntil(() => Game.FindWindow<Wnd_TeachMash>(w => true), 30, UnityEngine.Engine.Frame));
            UI_WindowGameMain main = (UI_WindowGameMain)Wnd_GameMain.Instance.contentPane;
            main.m_cmds.GetChildren().Cast<FairyGUI.GButton>().First(b => b.title == "砍伐").FireClick(false);
            // The mask hides as soon as the order is picked, before any tree is clicked.
            Assert.False(Wnd_TeachMash.Instance.isShowing);
            // Null: for 300 frames no second lesson comes while no tree has been ordered.
            Assert.Null(Game.RunUntil(() => Game.FindWindow<Wnd_Teach>(w => true), 300, UnityEngine.Engine.Frame));
            Map map = World.Instance.map;
            int tree = 0;
            // The callback returns false to stop the walk at the first plant whose harvest carries
            // the Cut tag.
            GridMgr.Inst.DoAroundKey(map.Things.GetPlayerActiveNpcs()[0].Key, 30, (i, k) =>
            {
                Thing t = map.Things.GetThingAtGrid(k, g_emThingType.Plant);
                // Not every plant def has a harvest or a harvest tag, so both are checked for null
                // first.
                if (t != null && t.def.Harvest != null && t.def.Harvest.HarvestTag != null && t.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut))
                    tree = k;
                return tree == 0;
            });
            // The click lands in the 砍伐 command mode that the mask's button left on, so it gives
            // the order.
            UILogicMgr.Instance.OnMapClick(World.Instance.Key2Position(tree), tree, 0);
            teach = Game.RunUntil(() => Game.FindWindow<Wnd_Teach>(w => true), 30, UnityEngine.Engine.Frame);
            Assert.NotNull(teach);
            Assert.Equal(UILogicMgr.Instance.GetTeacherData(20002), ((UI_WindowTeach)teach.contentPane).title);
        }
        finally
        {
            GameWatch.Instance.LoadFile = null;
        }
    }
}
