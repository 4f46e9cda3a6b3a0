using System.Collections.Generic;
using System.Linq;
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
        // Any disciple, not only npc, may take the order.
        Npc worker = Game.RunUntil(() => map.Things.GetPlayerActiveNpcs().Find(n => n.JobEngine.CurJob is JobCutoff), 3000);
        Assert.NotNull(worker);
        // Kept to check that the worker has moved off this job once it is done.
        JobBase job = worker.JobEngine.CurJob;
        Game.RunUntil(() => plant.IsValid ? null : "", 3000);
        Assert.False(plant.IsValid);
        // The command can outlast the plant by some frames, so it is waited for separately.
        Game.RunUntil(() => CommandMgr.Instance.ThingHaveCommand(plant) ? null : "", 300);
        Assert.False(CommandMgr.Instance.ThingHaveCommand(plant));
        Assert.NotSame(job, worker.JobEngine.CurJob);
    }

    // A starving disciple with no food in reach eats from the fertile ground where he stands, as his own
    // EatFood order sends him (WorkParam2 2): the meal is eaten and his hunger eased.
    [Fact]
    public void AStarvingDiscipleEatsFromTheGround()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        Command cmd = npc.CheckCommandSingle("EatFood");
        cmd.WorkParam0 = 4;
        // WorkParam1 is his own cell: the ground he stands on is where he eats.
        cmd.WorkParam1 = npc.Key;
        cmd.WorkParam2 = 2;
        // Read before the job starts, to compare with after it.
        float food = npc.Needs.GetNeedValue(g_emNeedType.Food);
        JobBase job = JobMgr.Instance.CreateJob("JobEatFood", cmd);
        npc.JobEngine.BeginJobImmediately(job);
        Game.RunUntil(() => job.IsFinished ? "" : null, 600);
        // Did: the job did its work, not just ended.
        Assert.True(job.Did);
        Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Food) > food);
    }

    // Hungry and thirsty disciples, in the colony as the GameWorld scene starts it with the biome's first food
    // and water, find them, eat and drink.
    [Fact]
    public void HungryDisciplesEatAndDrink()
    {
        Map map = Colony.Running();
        var disciples = map.Things.GetPlayerActiveNpcs().ToList();
        foreach (Npc npc in disciples)
        {
            npc.Needs.GetNeed(g_emNeedType.Food).ChangeValue(25);
            npc.Needs.GetNeed(g_emNeedType.Water).ChangeValue(25);
        }
        // The wait ends only once every disciple is above 50 in both needs.
        Game.RunUntil(() => disciples.All(n => n.Needs.GetNeedValue(g_emNeedType.Food) > 50 && n.Needs.GetNeedValue(g_emNeedType.Water) > 50) ? "" : null, 4000);
        foreach (Npc npc in disciples)
        {
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Food) > 50);
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Water) > 50);
        }
    }

    // What frees an idle disciple standing on a walkable cell: JobFree's stroll to a cell (path end Immediately)
    // finds its path, and the walk to a walkable cell, begun when he has stood still too long, ends as it starts.
    [Fact]
    public void AnIdleDiscipleIsNotHeldOnHisCell()
    {
        Map map = Colony.Running();
        // Off buildings and on a walkable cell, as this case needs.
        Npc npc = map.Things.GetPlayerActiveNpcs().First(n => n.InBuilding == null && map.CheckGridWalkAble(n.Key));
        int key = Colony.FreeKeys(map, npc.Key, 1)[0];
        // CheckPath gives back the target key when a path to it is found.
        Assert.Equal(key, map.CheckPath(npc, key, g_emPathEndMode.Immediately, false, false));
        npc.JobEngine.BeginJob(new JobGoToWalkable());
        // Already on a walkable cell, the walk ends as it begins, leaving no current job.
        Assert.Null(npc.JobEngine.CurJob);
    }

    // The player's "Hunting" order on an animal: a disciple takes it, fights the animal bare-handed (his race's
    // attack), wounds and kills it, and butchers the carcass.
    [Fact]
    public void ADiscipleHuntsAnOrderedAnimal()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs()[0];
        // The third free key; camp None, so the rabbit is on no side.
        Npc rabbit = ThingMgr.Instance.AddNpc("Rabbit", Colony.FreeKeys(map, npc.Key, 3)[2], map, ObnoVo.Fight.g_emFightCamp.None);
        Assert.NotNull(rabbit.AddCommandIfNotExist("Hunting", true));
        // Death comes first; the carcass stays valid until it is butchered.
        Game.RunUntil(() => rabbit.IsDeath ? "" : null, 4000);
        Assert.True(rabbit.IsDeath);
        Game.RunUntil(() => rabbit.IsValid ? null : "", 3000);
        Assert.False(rabbit.IsValid);
    }

    // A disciple on a cell no one can walk (deep water that a stroll, walking straight, crossed): no path starts
    // there, so the stand-still check's walk to the nearest walkable cell (JobGoToWalkable) goes straight to it.
    [Fact]
    public void ADiscipleOnAnUnwalkableCellWalksOffIt()
    {
        Map map = Colony.Running();
        Npc npc = map.Things.GetPlayerActiveNpcs().First(n => n.InBuilding == null);
        int home = npc.Key, key = 0;
        // Within 60 cells, an unwalkable cell with no building or plant on it; the callback stops
        // at the first one.
        GridMgr.Inst.DoAroundKey(home, 60, (i, k) =>
        {
            if (!map.CheckGridWalkAble(k) && map.Things.GetThingAtGrid(k, g_emThingType.Building) == null && map.Things.GetThingAtGrid(k, g_emThingType.Plant) == null) key = k;
            return key == 0;
        });
        try
        {
            npc.SetPostion(key, true);
            Game.RunUntil(() => map.CheckGridWalkAble(npc.Key) ? "" : null, 300);
            Assert.True(map.CheckGridWalkAble(npc.Key));
        }
        finally
        {
            // Put back home even if he never walks off.
            npc.SetPostion(home, true);
        }
    }

    // A disciple who fancies another who has no relation to him, talking to him as LikeInteractive has them talk:
    // he declares himself, and the other's missing relation is no error.
    [Fact]
    public void ADiscipleDeclaresAOneSidedFancy()
    {
        var npcs = Colony.Running().Things.GetPlayerActiveNpcs();
        // b has no relation to a in b's own data.
        Npc a = npcs[0], b = npcs.First(n => n != a && n.PropertyMgr.RelationData.GetRelationShip(a) == null);
        a.PropertyMgr.RelationData.AddRelationShip(b, "Fancy");
        try
        {
            // Nothing is asserted: the test passes if no call throws.
            for (int i = 0; i < 50; i++)
                a.PropertyMgr.RelationData.LikeInteractive(3, b);
        }
        finally
        {
            a.PropertyMgr.RelationData.RemoveRelationShip(b, "Fancy");
            // Lover is removed too, in case the declaration made them lovers.
            a.PropertyMgr.RelationData.RemoveRelationShip(b, "Lover");
        }
    }

    // A visitor come by an event (Map.AddWalker with the event's id, as an event calls it): when his wait is over he
    // stays, a disciple of the player's sect.
    [Fact]
    public void AVisitorStaysAsADiscipleWhenHisWaitIsOver()
    {
        Map map = Colony.Running();
        List<Npc> before = map.Things.GetActiveNpcs();
        map.AddWalker("Human", 1, "来访", (int)g_emHelpType.Vistor, 1);
        // Except and Single require exactly one new active npc.
        Npc npc = map.Things.GetActiveNpcs().Except(before).Single();
        try
        {
            Assert.IsType<JobWaitHelp>(npc.JobEngine.CurJob);
            Game.RunUntil(() => npc.JobEngine.CurJob is JobWaitHelp ? null : "", 9000);
            Assert.Equal(g_emNpcRank.Disciple, npc.Rank);
            Assert.Equal(ObnoVo.Fight.g_emFightCamp.Player, npc.Camp);
        }
        finally
        {
            // Removed even once he has joined, so other tests see the sect as it was.
            ThingMgr.Instance.RemoveThing(npc);
        }
    }
}
