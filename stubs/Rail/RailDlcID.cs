// Stand-in for the WeGame rail SDK (namespace rail): a DLC's id.
namespace rail
{
    public struct RailDlcID
    {
        public ulong id_;

        public RailDlcID(ulong id)
        {
            id_ = id;
        }
    }
}
