// Stand-in for the WeGame rail SDK (namespace rail): an event listener.
namespace rail
{
    public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);
}
