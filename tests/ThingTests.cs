using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ObnoVo;
using ObnoVo.SaveLoad;
using Xunit;

public class ThingTests
{
    // An item and a plant put beside a disciple as the game puts them, stepped, then saved as WorldMgr saves
    // them (ThingMgr's SL_Things through the game's JSON settings) and read back.
    [Fact]
    public void PlacedThingsComeBackFromASave()
    {
        Map map = Colony.Running();
        List<int> keys = Colony.FreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 2);
        ItemThing item = ThingMgr.Instance.AddItemThing(keys[0], "Item_Wood", map, 7);
        PlantThing plant = ThingMgr.Instance.AddPlantThing(keys[1], "Tree", map);
        plant.GrowProgress = 40f;
        Game.RunUntil<string>(() => null, 60);
        Assert.True(item.IsValid && plant.IsValid);

        string js = JsonConvert.SerializeObject(ThingMgr.Instance.GetSaveData(), GameWatch.JsonSetting);
        SL_Things back = JsonConvert.DeserializeObject<SL_Things>(js, GameWatch.JsonSetting);

        ItemThing item2 = back.Things.Single(t => t.ID == item.ID) as ItemThing;
        PlantThing plant2 = back.Things.Single(t => t.ID == plant.ID) as PlantThing;
        Assert.Equal(new object[] { "Item_Wood", item.Count, item.Key }, new object[] { item2.def.Name, item2.Count, item2.Key });
        Assert.Equal(7, item2.Count);
        Assert.Equal(new object[] { "Tree", plant.Key, plant.GrowProgress, plant.PlantState }, new object[] { plant2.def.Name, plant2.Key, plant2.GrowProgress, plant2.PlantState });
        Assert.True(plant.GrowProgress >= 40f);
    }
}
