using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using Xunit;

public class HaulTests
{
    // The running game as the player has it: the main window shown, so that a help window the player's orders
    // open is the top window and is closed as the player closes it.
    static Map Playing()
    {
        Map map = Colony.Running();
        Game.RunUntil(() => Wnd_GameMain.Instance.isShowing && MainManager.Instance.Runing ? "" : null, 3000);
        return map;
    }

    static List<int> LitFreeKeys(Map map, int center, int n)
    {
        return Colony.FreeKeys(map, center, n).Where(k => !map.IsInDark(k, true)).ToList();
    }

    static int Count(string name, bool stored)
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Item).Where(t => t.IsValid && t.def.Name == name && (!stored || t.AtG && t.SpaceThing != null)).Sum(t => t.Count);
    }

    // A rock ordered with the command list's 挖矿 (a map click in its command mode): a disciple walks up to the
    // rock, mines it and its stone drops.
    [Fact]
    public void ADiscipleMinesAnOrderedRock()
    {
        Map map = Playing();
        PlantThing rock = ThingMgr.Instance.AddPlantThing(LitFreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 20)[4], "RockGray", map);
        int stone = Count("Item_GrayRock", false);
        try
        {
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, null, g_emUICommandType.Mine);
            UILogicMgr.Instance.OnMapClick(GridMgr.Inst.Grid2Postion(rock.Key), rock.Key, 0);
        }
        finally
        {
            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
        }
        Assert.NotNull(rock.CheckCommandSingle("Mine"));
        Game.RunUntil(() => rock.IsValid ? null : "", 3000);
        Assert.False(rock.IsValid);
        Assert.True(Count("Item_GrayRock", false) > stone);
    }
}
