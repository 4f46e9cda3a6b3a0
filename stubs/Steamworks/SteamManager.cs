// Stand-in for the Steamworks.NET SteamManager: there is no Steam client here, so it is never initialized and
// its calls do nothing.
public class SteamManager
{
    public static SteamManager Instance { get; private set; }

    static SteamManager()
    {
        Instance = new SteamManager();
    }

    public static bool Initialized
    {
        get { return false; }
    }

    public void UnlockAchievement(string name)
    {
    }

    public void CleanAllAchievement()
    {
    }
}
