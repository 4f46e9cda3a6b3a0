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
        List<Npc> disciples = Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance != null && World.Instance.map.Things.GetPlayerActiveNpcs().Count > 0 ? new List<Npc>(World.Instance.map.Things.GetPlayerActiveNpcs()) : null, 3000);
        Assert.NotNull(disciples);
        Game.RunUntil(() => disciples.All(n => n.JobEngine.CurJob != null) ? "" : null, 600);
        foreach (Npc npc in disciples)
        {
            Assert.True(World.Instance.map.CheckKeyVaild(npc.Key));
            Assert.NotNull(npc.JobEngine.CurJob);
        }
    }

    // Teach mode, as the main menu's teach button starts it: the GameWorld scene loads the teach save and the
    // teacher's first lesson is shown over the running world.
    [Fact]
    public void TeachModeLoadsItsSaveAndTeaches()
    {
        Game.Start("GameWorld");
        GameWatch.Instance.NormalBegin = true;
        GameWatch.Instance.LoadFile = ".Teach.";
        try
        {
            Wnd_TalkPanel talk = Game.RunUntil(() => Game.FindWindow<Wnd_TalkPanel>(w => ((UI_WindowTalk)w.contentPane).m_Title.text == "教学"), 600);
            Assert.NotNull(talk);
            Assert.Equal(UILogicMgr.Instance.GetTeacherData(20001), typeof(Wnd_TalkPanel).GetField("Txt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(talk));
            Assert.Equal(g_emGameError.None, GameWatch.Instance.Error);
            Assert.True(GameMain.Instance.TeachMode);
            Assert.Equal(96, World.Instance.map.Size);
            Assert.NotEmpty(World.Instance.map.Things.GetPlayerActiveNpcs());
        }
        finally
        {
            GameWatch.Instance.LoadFile = null;
        }
    }
}
