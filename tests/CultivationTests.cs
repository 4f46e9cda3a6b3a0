using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using Xunit;

public class CultivationTests
{
    // A 丹炉 put down, the thing panel's 炼宝 pressed on a disciple skilled enough that the roll succeeds, and a 木头
    // clicked: he refines it into a combat fabao (FightFabao), and no error is logged.
    [Fact]
    public void ASuccessfulRefiningLeavesACombatFabao()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        g_emNpcRank rank = npc.Rank;
        // Twelve keys are taken so that indexes 10 and 3 exist: the stove goes on the 11th-nearest
        // free cell and the wood on the 4th.
        int[] keys = Colony.FreeKeys(map, npc.Key, 12).ToArray();
        GameMain.Instance.QuickBuild = true;
        BuildingThing stove = ThingMgr.Instance.AddBuildingThing(keys[10], "DanStove", map, "Item_IronBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
        GameMain.Instance.QuickBuild = false;
        map.DropItems("Item_Wood", null, 1, keys[3], true, true);
        ItemThing wood = map.Things.GetItemAtGrid(keys[3]), fabao = null;
        // The log length is taken here, so the check for "[Err]" at the end sees only what this
        // test logged.
        long logged = Game.LogLength();
        try
        {
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.ChangeGong(SchoolMgr.Instance.GongList[0]);
            // The +20 here must match the -20 in finally, or the skill boost leaks into later
            // tests.
            npc.PropertyMgr.SkillData.AddSkillLevelAddion(g_emNpcSkillType.Manual, 20);
            Wnd_GameMain.Instance.ShowThingInfo(npc);
            GList bnts = Wnd_GameMain.Instance.UIInfo.m_thinginfo.m_cmdbnts;
            // Single throws if the panel shows no "炼宝" button or more than one, so a renamed label
            // fails the test here.
            Enumerable.Range(0, bnts.numChildren).Select(bnts.GetChildAt).Single(b => b.text == "炼宝").FireClick(false);
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(wood.Key), wood.Key, 0);
            JobBase job = Game.RunUntil(() => npc.JobEngine.CurJob as JobRefiningFabao, 600);
            Game.RunUntil(() => job.IsFinished ? "" : null, 6000);
            // fabao is declared outside try, so finally can remove it even when an assert fails.
            // It stays null if no fabao by this author was found.
            fabao = ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().FirstOrDefault(t => t.IsFaBao && t.Author == npc.GetName());
            Assert.False(wood.IsValid);
            Assert.Equal(g_emItemLable.FightFabao, fabao.Fabao.Kind);
            Assert.True(fabao.Key > 0);
            Assert.DoesNotContain("[Err]", Game.LoggedSince(logged));
        }
        finally
        {
            npc.PropertyMgr.SkillData.AddSkillLevelAddion(g_emNpcSkillType.Manual, -20);
            npc.ChangeRank(rank);
            ThingMgr.Instance.RemoveThing(stove);
            if (fabao != null) ThingMgr.Instance.RemoveThing(fabao, true);
        }
    }

    // A disciple at the neck of his first stage (心境瓶颈, a Chance neck), calm and without a pill: his 突破 on the thing
    // panel, the window's button and his own cell clicked, the window shows the neck's chance times the luck effect
    // plus the additive effects (fengshui, light, weather, season, the place's ling and element). Made as lucky as
    // one can be, he breaks through, tried again after a failed try as the player tries again.
    [Fact]
    public void ACalmDiscipleWithoutAPillHasTheNecksChanceAndBreaksThrough()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs().Last();
        NpcPractice p = npc.PropertyMgr.Practice;
        g_emNpcRank rank = npc.Rank;
        // This is the luck addition that brings Luck to 10. For example, Luck 3 gives 7, which is
        // added after the chance is checked and removed in finally.
        float luck = 10 - npc.PropertyMgr.Luck;
        try
        {
            npc.ChangeRank(g_emNpcRank.Disciple);
            p.ChangeGong(SchoolMgr.Instance.GongList[0]);
            p.AddPractice(p.NextNeck.Location * p.CurStage.Value); // the years of practice to his first neck
            Assert.Equal(g_emGongBottleNeckType.Chance, p.CurNeck.Kind);
            npc.Needs.GetNeed(g_emNeedType.MindState).ChangeValue(60);
            Assert.Equal("平静", GameDefine.MindState2Txt[npc.Needs.GetNeedLevel(g_emNeedType.MindState)]);
            int key = npc.Key;
            // The first try opens the window that the chance check reads. Luck is still unchanged
            // at this point, so the shown rate is the calm baseline.
            Try(npc, key);
            // This is the same sum the window shows, read with the same key the cell click used.
            float chance = GameDefine.GetValueFromSting(p.CurNeck.SuccessChange, npc) * p.LuckEffectBroken() + p.FengshuiEffectBroken() + p.GetLightEffectBroken()
                + p.GetWeatherEffectBroken() + p.GetSeasonEffectBroken() + p.LingEffectBroken(key) + p.ElementEffectBroken(key);
            Assert.Equal(GameUlt.GetRateString(chance), ((UI_WindowBrokenNeck)Wnd_BrokenNeck.Instance.contentPane).m_n153.text);
            npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Luck, luck);
            for (int i = 0; i < 4 && p.TouchNeck; i++) // each failed try adds the neck's FailedChangeAdd: the fourth surely succeeds
            {
                // The first try was already made above, so only the retries call Try again.
                if (i > 0) Try(npc, key);
                JobBase job = Game.RunUntil(() => npc.JobEngine.CurJob as JobBrokenNeck, 300);
                Game.RunUntil(() => job.IsFinished ? "" : null, 3000);
            }
            Assert.False(p.TouchNeck);
        }
        finally
        {
            // The window is hidden here so it does not stay open over later tests.
            Wnd_BrokenNeck.Instance.Hide();
            npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Luck, -luck);
            npc.ChangeRank(rank);
        }
    }

    // With the ling a try costs, the game going (the talk the neck brings closed): the thing panel's 突破, the
    // window's 突破 button and the cell clicked, as the player does.
    static void Try(Npc npc, int key)
    {
        // Ling is filled first so a try is not refused for lack of ling.
        npc.AddLing(npc.MaxLing);
        // The game is waited on until it runs again, because the talk the neck brings leaves it
        // stopped.
        Game.RunUntil(() => MainManager.Instance.Runing ? "" : null, 60);
        Wnd_GameMain.Instance.ShowThingInfo(npc);
        GList bnts = Wnd_GameMain.Instance.UIInfo.m_thinginfo.m_cmdbnts;
        Enumerable.Range(0, bnts.numChildren).Select(bnts.GetChildAt).Single(b => b.text == "突破").FireClick(false);
        // One step passes so the window opens before its button is clicked.
        Game.RunUntil(() => null as string, 1);
        ((UI_WindowBrokenNeck)Wnd_BrokenNeck.Instance.contentPane).m_n145.FireClick(false);
        UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(key), key, 0);
        // One step passes so the click on the cell is taken as the order.
        Game.RunUntil(() => null as string, 1);
    }

    // A 蒲团 given to a disciple as his practice place, as the building's owner window gives it: he is its owner.
    [Fact]
    public void APracticeCushionHasTheDiscipleGivenItAsOwner()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        GameMain.Instance.QuickBuild = true;
        BuildingThing cushion = ThingMgr.Instance.AddBuildingThing(Colony.FreeKeys(map, npc.Key, 1)[0], "Cushion", map, "Item_Wood", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
        GameMain.Instance.QuickBuild = false;
        try
        {
            npc.SetPracticePlace(cushion);
            Assert.Contains(npc, cushion.Owners);
        }
        finally
        {
            // The practice place is cleared before the cushion is removed, so the npc keeps no
            // reference to a removed building.
            npc.SetPracticePlace(null);
            ThingMgr.Instance.RemoveThing(cushion);
        }
    }
}
