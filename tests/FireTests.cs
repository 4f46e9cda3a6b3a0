using System.Linq;
using ObnoVo;
using Xunit;

public class FireTests
{
    // A fire set on a wild tree (outside the sect, where no disciple is sent to put it out) as the map sets one:
    // the fire burns the tree down, dead by fire (about 75 game seconds at the fire's full power of 3 a second),
    // and goes out by itself once nothing on its cell is left to burn. Rain would put it out first (a new player's first
    // game brings a rainstorm after its opening): the weather is kept clear meanwhile.
    [Fact]
    public void AFireBurnsATreeDownAndGoesOut()
    {
        Map map = Colony.Running();
        PlantThing tree = ThingMgr.Instance.GetThingList(g_emThingType.Plant).OfType<PlantThing>()
            .First(p => p.def.Name == "Tree" && p.AtG && !p.IsDeath && !map.IsInActivityScope(p.Key));
        // Outside the sect, no disciple comes to put this fire out, so only the tree and the
        // weather decide how it ends.
        map.Spread.AddFireAtKey(tree.Key, 1, false);
        Game.RunUntil(() =>
        {
            // Cleared at every check, before each frame, so rain that starts mid-run is gone
            // before it can put the fire out.
            World.Instance.Weather.ClearAllWeather();
            // The tree dies before its fire goes out, so both must hold before the wait ends.
            return tree.IsDeath && map.Spread.GetSpreadPower(tree.Key, g_emSpreadKind.Fire) == 0 ? "" : null;
        }, 3000);
        Assert.Equal(g_emPlantState.FireDie, tree.PlantState);
        Assert.True(tree.IsDeath);
        Assert.Equal(0, map.Spread.GetSpreadPower(tree.Key, g_emSpreadKind.Fire));
    }
}
