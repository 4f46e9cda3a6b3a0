using ObnoVo;
using Xunit;

public class JobTests
{
    // The player's "Cutoff" order on a plant, given as the command map mode gives it: a disciple's behaviour
    // finds it, the job walks to the plant and cuts it off, and the order is finished.
    [Fact]
    public void ADiscipleCutsOffAnOrderedPlant()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        PlantThing plant = ThingMgr.Instance.AddPlantThing(Colony.FreeKeys(map, npc.Key, 1)[0], "Grass", map);
        Command cmd = plant.AddCommandIfNotExist("Cutoff", true);
        Assert.NotNull(cmd);
        Npc worker = Game.RunUntil(() => map.Things.GetPlayerActiveNpcs().Find(n => n.JobEngine.CurJob is JobCutoff), 3000);
        Assert.NotNull(worker);
        JobBase job = worker.JobEngine.CurJob;
        Game.RunUntil(() => plant.IsValid ? null : "", 3000);
        Assert.False(plant.IsValid);
        Game.RunUntil(() => CommandMgr.Instance.ThingHaveCommand(plant) ? null : "", 300);
        Assert.False(CommandMgr.Instance.ThingHaveCommand(plant));
        Assert.NotSame(job, worker.JobEngine.CurJob);
    }
}
