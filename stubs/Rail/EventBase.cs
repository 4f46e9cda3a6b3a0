// Stand-in for the WeGame rail SDK (namespace rail): what an event brings.
namespace rail
{
    public class EventBase
    {
        public RailResult result = RailResult.kErrorUnknown;
    }
}
