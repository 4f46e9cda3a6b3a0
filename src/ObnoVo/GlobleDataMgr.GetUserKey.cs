/*
 * Builds the current user's key as an MD5 hash of the user name and machine name, computed on
 * first call and cached in a static field shared by all instances.
 */
namespace ObnoVo
{
    using System;

    public partial class GlobleDataMgr
    {
        private static string s_UserKey;

        //本机本用户的稳定标识，用来分辨存档是否属于这个用户
        public string GetUserKey()
        {
            if (s_UserKey == null)
            {
                s_UserKey = Assets.USecurity.Md5.ComputeHash(string.Format("{0}@{1}", Environment.UserName, Environment.MachineName));
            }
            return s_UserKey;
        }
    }
}
