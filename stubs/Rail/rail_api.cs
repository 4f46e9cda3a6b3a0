// Stand-in for the WeGame rail SDK (namespace rail): the entry to the SDK.
namespace rail
{
    public static class rail_api
    {
        static IRailFactory s_Factory = new IRailFactory();

        public static IRailFactory RailFactory()
        {
            return s_Factory;
        }
    }
}
