using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using UnityEngine;
using Xunit;

public class MagicTests
{
    // A disciple who has the magic 开窍明心 (Healing_Intelligence) and ling enough casts it from its button on
    // the thing panel, as the player presses it: the ling it costs is spent and his intelligence raised.
    [Fact]
    public void ADiscipleCastsAMagicFromItsButton()
    {
        Map map = Colony.Running();
        // The least intelligent disciple who has not yet had this magic.
        Npc npc = map.Things.GetPlayerActiveNpcs().Where(n => !n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Intelligence)).OrderBy(n => n.PropertyMgr.Intelligence).First(); // once in a life
        g_emNpcRank rank = npc.Rank;
        // For example, intelligence 9 loses 5 to reach 4; at 3 nothing is removed.
        float dull = Mathf.Max(0, npc.PropertyMgr.Intelligence - 4); // at 4 or less the magic surely raises it
        try
        {
            npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Intelligence, -dull);
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.ChangeGong(SchoolMgr.Instance.GongList[0]);
            npc.PropertyMgr.Practice.AddMagic("Healing_Intelligence");
            npc.AddLing(100);
            float ling = npc.LingV, intelligence = npc.PropertyMgr.Intelligence;
            Wnd_GameMain.Instance.ShowThingInfo(npc);
            GList bnts = ((UI_WindowGameMain)Wnd_GameMain.Instance.contentPane).m_thinginfo.m_magicbnts;
            Enumerable.Range(0, bnts.numChildren).Select(i => bnts.GetChildAt(i).asButton).Single(b => b.title == "开窍明心").FireClick(false);
            // The cast runs as a JobAbsorbGong.
            JobBase job = Game.RunUntil(() => npc.JobEngine.CurJob as JobAbsorbGong, 300);
            Assert.NotNull(job);
            Assert.True(npc.LingV <= ling - 60); // spent as the cast begins; he gathers some back while casting
            Game.RunUntil(() => job.IsFinished ? "" : null, 900);
            Assert.True(job.Did);
            Assert.True(npc.PropertyMgr.Intelligence > intelligence);
        }
        finally
        {
            npc.PropertyMgr.Practice.Magics.Remove("Healing_Intelligence");
            npc.ChangeRank(rank);
            // Rank, magic and intelligence are put back for later tests in the same colony.
            npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Intelligence, dull);
        }
    }
}
