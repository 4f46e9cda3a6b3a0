using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using Xunit;

public class HaulTests
{
    /// <summary>
    /// Free cells near center that are not dark; the result can hold fewer than n keys.
    /// </summary>
    static List<int> LitFreeKeys(Map map, int center, int n)
    {
        return Colony.FreeKeys(map, center, n).Where(k => !map.IsInDark(k, true)).ToList();
    }

    /// <summary>
    /// Sums stack counts, not things. Stored means lying on the ground in a space (AtG with a
    /// SpaceThing).
    /// </summary>
    static int Count(string name, bool stored)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(t => t.IsValid && t.def.Name == name && (!stored || t.AtG && t.SpaceThing != null)).Sum(t => t.Count);
    }

    // A rock ordered with the command list's 挖矿 (a map click in its command mode): a disciple walks up to the
    // rock, mines it and its stone drops.
    [Fact]
    public void ADiscipleMinesAnOrderedRock()
    {
        Map map = Colony.Running();
        // The fifth lit free key, so at least five are needed.
        PlantThing rock = ThingMgr.Instance.AddPlantThing(LitFreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 20)[4], "RockGray", map);
        int stone = Count("Item_GrayRock", false);
        try
        {
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, null, g_emUICommandType.Mine);
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(rock.Key), rock.Key, 0);
        }
        finally
        {
            // Select mode is restored even if the click throws, so later clicks do not give Mine
            // orders.
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
        }
        Assert.NotNull(rock.CheckCommandSingle("Mine"));
        Game.RunUntil(() => rock.IsValid ? null : "", 3000);
        Assert.False(rock.IsValid);
        Assert.True(Count("Item_GrayRock", false) > stone);
    }

    // A storage area dragged out with the build menu's 区域 → 储存区, and twelve stacks of four kinds dropped about it:
    // the disciples carry each in whole, all that was dropped is stored, each cell holds one kind, and each
    // cell's lock total is what is left of its capacity; no two carriers reserve one cell (no lock error logged).
    [Fact]
    public void ItemsAreHauledIntoAStorageAreaWithTheirCountsKept()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        List<int> free = LitFreeKeys(map, npc.Key, 300);
        // The first free key whose 4×4 rectangle is all free; a rectangle that yields fewer than
        // 16 cells is skipped.
        int corner = free.First(k => { int[] p = GridMgr.Inst.Key2P(k); List<int> r = GridMgr.Inst.GetRectGrid(p[0], p[1], p[0] + 3, p[1] + 3); return r.Count == 16 && r.All(free.Contains); });
        int[] c = GridMgr.Inst.Key2P(corner);
        // The far corner is inclusive: cells c to c+3 on each axis make 16.
        int far = GridMgr.Inst.P2Key(c[0] + 3, c[1] + 3);
        try
        {
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Area, null, g_emUICommandType.AreaStorage);
            UILogicMgr.Instance.OnMapDragBegin(GridMgr.Inst.Grid2Postion(corner), corner, 0);
            UILogicMgr.Instance.OnMapDragEnd(GridMgr.Inst.Grid2Postion(far), far, 0);
        }
        finally
        {
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
        }
        AreaBase area = AreaMgr.Instance.CheckArea(corner, "Storage");
        Assert.Equal(16, area.m_lisSpace.Count);

        // Drop cells lie more than 2 cells from every area cell, so each stack has to be carried
        // in.
        List<int> keys = free.Where(k => area.m_lisGrids.All(g => GridMgr.Inst.Distance(g, k) > 2)).ToList();
        string[] kinds = { "Item_Marble", "Item_IronOre", "Item_Cloth", "Item_Leather" };
        var all = kinds.ToDictionary(k => k, k => Count(k, false));
        // The log length is taken before the drops, so only the hauling's own log lines are
        // searched.
        long logged = Game.LogLength();
        // Kinds cycle by i % 4 and stack sizes run from 10 to 21, so marble 42, iron ore 45, cloth
        // 48, leather 51. keys[i * 5] needs at least 56 keys.
        for (int i = 0; i < 12; i++)
        {
            map.DropItems(kinds[i % 4], null, 10 + i, keys[i * 5], true, true);
            // Totals start from what was already on the map, so those items must end up stored as
            // well.
            all[kinds[i % 4]] += 10 + i;
        }
        Game.RunUntil(() => all.All(d => Count(d.Key, true) == d.Value) ? "" : null, 6000);
        foreach (var d in all) Assert.Equal(d.Value, Count(d.Key, true));
        foreach (SpaceThing s in area.m_lisSpace.Where(s => s.CurThing != null))
        {
            Assert.Same(s.LockThingDef, s.CurThing.def);
            // The lock reserves the room left on the cell; if MaxStack were 50 with 42 stored, 8
            // would be locked.
            Assert.Equal(s.CurThing.def.MaxStack - s.CurThing.Count, s.Lock.ToltalCount);
            Assert.True(s.Lock.ToltalCount >= 0);
        }
        Assert.DoesNotContain("Lock Error", Game.LoggedSince(logged));
    }

    // The thing panel's 移除 on a ripe rice plant, as the player clicks it: a disciple removes the plant, which
    // does not stay behind harvested as 砍伐's cut leaves it. 砍伐 on a grown tree leaves its stump, which 移除 takes away.
    [Fact]
    public void ThePanelsCutLeavesAStumpAndRemoveTakesAPlantAway()
    {
        Map map = Colony.Running();
        List<int> keys = LitFreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 20);
        PlantThing rice = ThingMgr.Instance.AddPlantThing(keys[5], "Plant_Rice", map);
        rice.GrowProgress = 100f;
        Press(rice, "移除");
        Assert.NotNull(rice.CheckCommandSingle("Cutoff"));
        // The wait also ends on HarvestedDie, so a rice plant left standing harvested fails at
        // once.
        Game.RunUntil(() => !rice.IsValid || rice.PlantState == g_emPlantState.HarvestedDie ? "" : null, 3000);
        Assert.False(rice.IsValid);

        PlantThing tree = ThingMgr.Instance.AddPlantThing(keys[6], "Tree", map);
        tree.GrowProgress = 100f;
        Press(tree, "砍伐");
        Game.RunUntil(() => !tree.IsValid || tree.PlantState == g_emPlantState.HarvestedDie ? "" : null, 3000);
        Assert.Equal(g_emPlantState.HarvestedDie, tree.PlantState);
        // The stump is the same tree thing, still valid in HarvestedDie.
        Assert.True(tree.IsValid);
        Press(tree, "移除");
        Game.RunUntil(() => !tree.IsValid ? "" : null, 3000);
        Assert.False(tree.IsValid);
    }

    // Clicks the plant's cell and then the thing panel's button of that name; a disciple passing over the cell is
    // selected first: the player clicks again.
    static void Press(PlantThing plant, string name)
    {
        GList bnts = Wnd_GameMain.Instance.UIInfo.m_thinginfo.m_cmdbnts;
        GObject bnt = null;
        // At most 9 clicks; each one may select a passing disciple instead of the plant.
        for (int i = 0; i < 9 && bnt == null; i++)
        {
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(plant.Key), plant.Key, 0);
            bnt = Enumerable.Range(0, bnts.numChildren).Select(bnts.GetChildAt).FirstOrDefault(b => b.text == name);
        }
        bnt.FireClick(false);
    }
}
