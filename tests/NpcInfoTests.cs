using ObnoVo;
using ObnoVo.UI.InGame;
using Xunit;

public class NpcInfoTests
{
    // The player picks a disciple by his head in the main window's list, opens the NPC info window by the thing
    // panel's info button and goes to its mood tab: the tab's bar shows the disciple's mood.
    [Fact]
    public void TheMoodTabShowsTheDisciplesMood()
    {
        Colony.Running();
        UI_WindowGameMain main = Wnd_GameMain.Instance.UIInfo;
        try
        {
            Game.RunUntil(() => main.m_lisNpcs.numChildren > 0 ? "" : null, 100);
            main.m_lisNpcs.GetChildAt(0).FireClick(false);
            Npc npc = (Npc)UILogicMode_Select.Instance.CurSelectThing;
            main.m_thinginfo.m_NpcInfoBnts.GetChild("Info").FireClick(false);
            UI_NpcInfo info = Wnd_NpcInfo.Instance.UIInfo;
            Assert.True(Wnd_NpcInfo.Instance.isShowing);
            info.m_NpcInfoBnts.GetChild("Mood").FireClick(false);
            Game.RunUntil<string>(() => null, 2);
            Assert.True(npc.PropertyMgr.MoodData.RealMoodValue > 0);
            Assert.InRange(info.m_n116.m_n76.value, npc.PropertyMgr.MoodData.RealMoodValue - 1, npc.PropertyMgr.MoodData.RealMoodValue + 1);
        }
        finally
        {
            Wnd_NpcInfo.Instance.Hide();
            UILogicMode_Select.Instance.ClearSelect();
        }
    }
}
