// Stand-in for the WeGame rail SDK (namespace rail): the events the game listens for.
namespace rail
{
    public enum RAILEventID
    {
        kRailEventDlcCheckAllDlcsStateReadyResult,
        kRailEventPlayerAchievementReceived,
    }
}
