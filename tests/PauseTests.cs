using ObnoVo;
using ObnoVo.UI.InGame;
using Xunit;

public class PauseTests
{
    // The opening's gong list shown while the teacher's talk holds the game, as a new game can show them: the
    // player closes the gong list, then the talk, and the game runs on.
    [Fact]
    public void TheGameRunsOnAfterTheGongListAndATalkClose()
    {
        Colony.Running();
        try
        {
            Wnd_TalkPanel.Talk("神秘修行者", UILogicMgr.Instance.GetTeacherData(10003));
            Wnd_SelectGongs2.Instance.Select(null, null, SchoolMgr.Instance.GongList[0]);
            // While the gong list or the talk is open, the game stays held.
            Assert.False(MainManager.Instance.Runing);
            ((UI_WindowSelectGong2)Wnd_SelectGongs2.Instance.contentPane).m_n59.FireClick(false);
            Wnd_TalkPanel.Instance.Hide();
            // RunUntil gives null if the game does not run again within 30 steps.
            Assert.NotNull(Game.RunUntil(() => MainManager.Instance.Runing ? "" : null, 30));
        }
        finally
        {
            // Other tests share this game, so it must not be left paused.
            if (!MainManager.Instance.Runing) MainManager.Instance.Play();
        }
    }
}
