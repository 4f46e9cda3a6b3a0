using UnityEngine;
using System.Linq;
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

    // A disciple's fun running out, as his need falls below zero from just above it: he has the lowest fun mood,
    // 无聊透顶, and not the one above it.
    [Fact]
    public void ADiscipleWithNoFunLeftIsBoredStiff()
    {
        Npc npc = Colony.Running().Things.GetPlayerActiveNpcs()[0];
        npc.Needs.AddNeedValue(g_emNeedType.Fun, 0.5f - npc.Needs.GetNeedValue(g_emNeedType.Fun));
        npc.Needs.AddNeedValue(g_emNeedType.Fun, -0.6f);
        Assert.Equal("Entertainment1", npc.PropertyMgr.MoodData.MoodList["Entertainment"][0].def.Name);
    }

    // A disciple near death who then falls (the Health messages of NpcUIEvent.txt): the graver message, 濒临死亡, stays
    // and is not replaced by 倒下了.
    [Fact]
    public void AGraverHealthMessageIsNotReplacedByALesserOne()
    {
        Npc npc = Colony.Running().Things.GetPlayerActiveNpcs()[0];
        try
        {
            MsgMgr.Instance.AddMsg(11, npc);
            MsgMgr.Instance.AddMsg(9, npc);
            Assert.Contains("濒临死亡", MsgMgr.Instance.GetNpcMsgs(npc));
            Assert.DoesNotContain("倒下了", MsgMgr.Instance.GetNpcMsgs(npc));
        }
        finally
        {
            MsgMgr.Instance.RemoveMsgByType("Health", npc);
        }
    }

    // A drag on the map round a second disciple while one is selected: the middle button pans the map and keeps the
    // selection; only the left button's drag selects the disciples in its box.
    [Fact]
    public void OnlyALeftButtonDragSelectsTheDisciplesInItsBox()
    {
        Map map = Colony.Running();
        Npc a = map.Things.GetPlayerActiveNpcs()[0];
        Npc b = map.Things.GetPlayerActiveNpcs().OrderBy(n => GridMgr.Inst.Distance(n.Key, a.Key)).Last();
        Vector3 p = b.view.transform.position;
        try
        {
            UILogicMode_Select.Instance.SelectThing(a);
            foreach (int bnt in new[] { 2, 0 })
            {
                UILogicMgr.Instance.OnMapDragBegin(p - new Vector3(0.5f, 0.5f), b.Key, bnt);
                UILogicMgr.Instance.OnMapDragEnd(p + new Vector3(0.5f, 0.5f), b.Key, bnt);
                Assert.Equal(bnt == 2 ? a : b, Assert.Single(UILogicMode_Select.Instance.SelectThings));
            }
        }
        finally
        {
            UILogicMode_Select.Instance.ClearSelect();
        }
    }
}
