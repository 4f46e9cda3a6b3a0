using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo;
using ObnoVo.SaveLoad;
using Xunit;

public class CommandJsonTests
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
        Assert.Same(wood, c.WorkParam);
        Assert.Equal(42, c.WorkParam0);
        Assert.Equal(new List<int> { 3, 1, 2 }, c.WorkParam1);
        Assert.Null(c.WorkParam2);
    }
}
