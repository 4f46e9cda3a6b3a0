using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.Fight;
using ObnoVo.UI.InGame;
using Xunit;

public class SpellTests
{
    // A disciple who has learned a ling-restoring spell aimed by hand (a fight skill drawn as an esoterica book draws
    // it, EsotericaMgr.RandomEsoterica) fights a rabbit (the thing panel's attack button, then a click on it) and
    // casts the spell from its button on the panel: while his ling is below its cost the button does nothing; with
    // ling enough he clicks it, then another disciple, who gains the spell's Value in ling.
    [Fact]
    public void ALingRestoringSpellRestoresItsValue()
    {
        Map map = Colony.Running();
        List<Npc> npcs = map.Things.GetPlayerActiveNpcs().Where(n => !n.IsHide).ToList();
        Npc npc = npcs[0], friend = npcs[1];
        g_emNpcRank rank = npc.Rank;
        float ling = npc.LingV, friendLing = friend.LingV;
        FightSkillDef skill = FightMgr.Instance.SkillTemplate.RandomNewDef(1);
        // Skills are drawn until one restores ling, is aimed at one thing and has no radius. Each
        // rejected def is removed from the template.
        while (skill.Kind != g_emFightSkillKind.Health || skill.SelectType != "SelectThing" || skill.Radius > 0)
        {
            FightMgr.Instance.SkillTemplate.RemoveDef(skill.Name);
            skill = FightMgr.Instance.SkillTemplate.RandomNewDef(1);
        }
        Npc rabbit = null;
        try
        {
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.ChangeGong(SchoolMgr.Instance.GongList[0]);
            friend.PropertyMgr.Practice.ChangeGong(SchoolMgr.Instance.GongList[0]); // one who practises: a mortal takes a spell five times
            // The friend starts at 0 ling, so the ling he gains equals his final ling and can be
            // compared with Value.
            friend.AddLing(-friendLing);
            npc.FightBody.AddSkill(skill.Name); // as EsotericaMgr.EsotericaFinish gives a book's fight skill, last cast at 0
            // The skill was last cast at 0, so the test waits until its cooldown has passed.
            Game.RunUntil(() => World.Instance.TolSecond > FightMgr.Instance.GetSkillCD(skill, npc) ? "" : null, 600);
            // The third free key leaves a grid between the disciple and the rabbit.
            rabbit = ThingMgr.Instance.AddNpc("Rabbit", Colony.FreeKeys(map, npc.Key, 3)[2], map, g_emFightCamp.None);
            Wnd_GameMain.Instance.ShowThingInfo(npc);
            UI_Panel_ThingInfo panel = ((UI_WindowGameMain)Wnd_GameMain.Instance.contentPane).m_thinginfo;
            panel.m_atk.FireClick(false);
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(rabbit.Key), rabbit.Key, 0);
            Assert.NotNull(Game.RunUntil(() => npc.FightBody.IsFighting ? "" : null, 100));
            // The panel is rebuilt each time it is shown, so the button is looked up again on
            // every use.
            Func<GButton> button = () =>
            {
                Wnd_GameMain.Instance.ShowThingInfo(npc);
                return panel.m_magicbnts.GetChildren().Select(b => b.asButton).Single(b => b.title == skill.DisplayName);
            };

            // This sets his ling to one below the cost. With a cost of 10, his ling is 9.
            npc.AddLing(skill.LingCost - 1 - npc.LingV);
            button().FireClick(false);
            // The mode stays Select, which shows the click started no aiming.
            Assert.Equal(g_emUILogicMode.Select, UILogicMgr.Instance.Mode);

            // With a cost of 10, his ling goes from 9 to 19, which is enough for one cast.
            npc.AddLing(skill.LingCost);
            button().FireClick(false);
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(friend.Key), friend.Key, 0);
            Game.RunUntil(() => friend.LingV != 0 ? "" : null, 300);
            // Ling is a float, so it is compared to 3 decimal places.
            Assert.Equal(skill.Value, friend.LingV, 3);
        }
        finally
        {
            // The clean-up undoes the setup in reverse order. Rank and both ling values go back to
            // what they were at the start.
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
            if (rabbit != null) ThingMgr.Instance.RemoveThing(rabbit, true);
            npc.FightBody.InterruptFight();
            npc.FightBody.RemoveSkill(skill.Name);
            FightMgr.Instance.SkillTemplate.RemoveDef(skill.Name);
            npc.ChangeRank(rank);
            npc.AddLing(ling - npc.LingV);
            friend.AddLing(friendLing - friend.LingV);
        }
    }
}
