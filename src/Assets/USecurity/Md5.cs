using System.Security.Cryptography;
using System.Text;

namespace Assets.USecurity
{
    /// <summary>
    /// MD5 摘要，结果为小写十六进制
    /// </summary>
    public static class Md5
    {
        public static string ComputeHash(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb.ToString();
        }
    }
}
