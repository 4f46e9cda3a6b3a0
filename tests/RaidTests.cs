using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using Xunit;

public class RaidTests
{
    // Raids of power levels 1 and 2 called at the map's side, as the event Lua's AddEnemy calls them, arrive; the
    // level-2 raid comes with a leader, whose ling ceiling is raised by the row's ling per year of age.
    [Fact]
    public void RaidsAboveTheLowestLevelArriveWithTheirLeader()
    {
        Map map = Colony.Running();
        List<Npc> before = map.Things.GetActiveNpcs();
        List<Npc> raiders = new List<Npc>();
        try
        {
            foreach (int level in new[] { 1, 2 })
            {
                Assert.True(map.AddEnemyAtSide("Human", g_emThingDir.Left, level, g_emNpcRichLable.Normal));
                // New raiders are found against the NPCs present before the first raid. After the
                // loop the list holds both raids, so the finally removes them all.
                raiders = map.Things.GetActiveNpcs().Except(before).ToList();
                Assert.NotEmpty(raiders);
            }
            // Row 2, column 6 is the level-2 row's ling per year of age.
            int perYear = GameDefine.mapPowerLevel2Data[2][6];
            // A leader with no NpcLingMaxValue makes the comparison false and does not match.
            Assert.Contains(raiders, n => n.PropertyMgr.GetGetPropertyData("NpcLingMaxValue")?.basev >= n.Age * perYear && n.LingV > 0);
        }
        finally
        {
            raiders.ForEach(n => ThingMgr.Instance.RemoveThing(n, true));
        }
    }
}
