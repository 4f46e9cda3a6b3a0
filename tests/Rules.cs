using System;
using System.Reflection;
using ObnoVo;

// The managers the rule tests read, each made and initialised once as MainManager.Init does (the game's own
// when a game already runs in this process).
public static class Rules
{
    public static ThingMgr Things()
    {
        // A manager is made only when missing, so a running game's own is kept.
        if (ThingMgr.Instance == null)
            new ThingMgr().Init();
        return ThingMgr.Instance;
    }

    public static LuaMgr Lua()
    {
        if (LuaMgr.Instance == null)
            new LuaMgr().Init();
        return LuaMgr.Instance;
    }

    // GameWatch (which makes the game's JSON settings on Awake) with the command line the Steam build is started with.
    public static GameWatch Watch()
    {
        // This private field holds the arguments that Environment.GetCommandLineArgs returns. It
        // must be set before GameWatch.Instance is first read.
        typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic)
            .SetValue(null, new[] { "Launcher", "-st" });
        return GameWatch.Instance;
    }
}
