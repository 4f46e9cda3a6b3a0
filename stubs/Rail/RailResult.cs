// Stand-in for the WeGame rail SDK (namespace rail): results of its calls.
namespace rail
{
    public enum RailResult
    {
        kSuccess = 0,
        kErrorUnknown = 1,
    }
}
