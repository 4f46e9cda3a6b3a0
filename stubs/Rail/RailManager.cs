// Stand-in for the WeGame rail SDK's RailManager: there is no WeGame client here, so it is never initialized and
// its calls do nothing.
using rail;

public class RailManager
{
    public static RailManager Instance { get; private set; }

    static RailManager()
    {
        Instance = new RailManager();
    }

    public static bool Initialized
    {
        get { return false; }
    }

    public void RegisterCallback(RAILEventID id, RailEventCallBackHandler handler)
    {
    }

    public void UnlockAchievement(string name)
    {
    }

    // nothing is unlocked offline
    public bool CheckAchievement(string name)
    {
        return false;
    }

    public void UpdateAchievement()
    {
    }
}
