using System.Collections.Generic;
using ObnoVo;

// The map of a running GameWorld game, its opening over (the main window shown): the one an earlier test left running,
// or a new one started as the launcher does.
public static class Colony
{
    public static Map Running()
    {
        // A new game starts only when none is running, so tests share the world an earlier test
        // left behind.
        if (!(MainManager.Instance != null && MainManager.Instance.Runing && World.Instance != null))
        {
            Game.Start("GameWorld");
            GameWatch.Instance.NormalBegin = false;
        }
        return Game.RunUntil(() => MainManager.Instance != null && MainManager.Instance.Runing && World.Instance != null && World.Instance.map.Things.GetPlayerActiveNpcs().Count > 0 && Wnd_GameMain.Instance.isShowing ? World.Instance.map : null, 3000);
    }

    // Walkable cells without a thing, nearest first around the given key.
    public static List<int> FreeKeys(Map map, int center, int n)
    {
        List<int> keys = new List<int>();
        // The callback returns false once n keys are gathered. Callers index into the list, so
        // fewer than n free cells makes them throw.
        GridMgr.Inst.DoAroundKey(center, 8, (i, k) =>
        {
            // The center cell is skipped, so the npc's own cell is never handed out.
            if (k != center && map.CheckGridWalkAble(k) && map.Things.GetThingAtGrid(k, g_emThingType.Item) == null
                && map.Things.GetThingAtGrid(k, g_emThingType.Plant) == null && map.Things.GetThingAtGrid(k, g_emThingType.Building) == null)
                keys.Add(k);
            return keys.Count < n;
        });
        return keys;
    }
}
