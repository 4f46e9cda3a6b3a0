// Stand-in for the WeGame rail SDK (namespace rail): the factory of its helpers.
namespace rail
{
    public class IRailFactory
    {
        IRailDlcHelper m_DlcHelper = new IRailDlcHelper();

        public IRailDlcHelper RailDlcHelper()
        {
            return m_DlcHelper;
        }
    }
}
