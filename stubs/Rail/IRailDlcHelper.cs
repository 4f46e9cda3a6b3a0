// Stand-in for the WeGame rail SDK (namespace rail): the DLC helper; offline no DLC is installed and checks fail.
namespace rail
{
    public class IRailDlcHelper
    {
        public RailResult AsyncCheckAllDlcsStateReady(string user_data)
        {
            return RailResult.kErrorUnknown;
        }

        public bool IsDlcInstalled(RailDlcID dlc_id)
        {
            return false;
        }
    }
}
