using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo;
using ObnoVo.SaveLoad;
using Xunit;

public class JsonTests
{
    // A command's work parameters saved with the game's commands (SL_CMDs) through GameWatch's JSON settings
    // and read back keep their kinds: a thing comes back as the same thing by its ID, an int, a list.
    [Fact]
    public void ACommandKeepsItsParamsThroughJson()
    {
        Rules.Watch();
        if (WorldMgr.Instance == null)
            new WorldMgr().Init();
        ItemThing wood = Rules.Things().AddItemThing(0, "Item_Wood", null, 5);
        Command cmd = new Command("MakeItem");
        cmd.WorkParam = wood;
        cmd.WorkParam0 = 42;
        cmd.WorkParam1 = new List<int> { 3, 1, 2 };
        SL_CMDs saved = new SL_CMDs { id = 9 };
        saved.CMDs.Add(cmd);
        SL_CMDs back = JsonConvert.DeserializeObject<SL_CMDs>(JsonConvert.SerializeObject(saved, GameWatch.JsonSetting), GameWatch.JsonSetting);
        Command c = back.CMDs[0];
        Assert.Equal("MakeItem", c.CommandType);
        // Same: the ID resolves to the living thing, not a copy of it.
        Assert.Same(wood, c.WorkParam);
        Assert.Equal(42, c.WorkParam0);
        Assert.Equal(new List<int> { 3, 1, 2 }, c.WorkParam1);
        // An unset parameter stays null through the round trip.
        Assert.Null(c.WorkParam2);
    }

    // A def is saved by its name and kind and read back as ThingMgr's own def, the fields after it kept.
    [Fact]
    public void ADefIsSavedByName()
    {
        Rules.Watch();
        ThingDef marble = Rules.Things().GetDef(g_emThingType.Item, "Item_Marble");
        Dictionary<string, ThingDef> saved = new Dictionary<string, ThingDef> { { "a", marble }, { "b", ThingMgr.WoodDef } };
        string js = JsonConvert.SerializeObject(saved, GameWatch.JsonSetting);
        Dictionary<string, ThingDef> back = JsonConvert.DeserializeObject<Dictionary<string, ThingDef>>(js, GameWatch.JsonSetting);
        // Same: the def read back is ThingMgr's instance, not a new one.
        Assert.Same(marble, back["a"]);
        Assert.Same(ThingMgr.WoodDef, back["b"]);
    }
}
