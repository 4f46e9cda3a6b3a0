/*
 * Encrypts and decrypts strings with AES and makes MD5 hex digests, always working on the UTF-8
 * bytes of the text. Encrypt and Decrypt2Str both build their cipher through Create, so text
 * encrypted with a key string decrypts only with that same string. Ciphertext travels as Base64,
 * and a null text is encrypted as if it were empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets
{
    /// <summary>
    /// 加密工具：AES 加解密、MD5 摘要
    /// </summary>
    public static class USecurity
    {
        /// <summary>
        /// AES-256 加解密：密钥和初始向量由密钥字符串的 SHA256 / MD5 导出，密文为 Base64
        /// </summary>
        public static class AES
        {
            public static string Encrypt(string text, string key)
            {
                using (Aes aes = Create(key))
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    // TransformFinalBlock applies PKCS7 padding, so the output is always a whole
                    // number of 16-byte blocks: a 5-byte text gives 16 bytes, and a 16-byte text
                    // gives 32.
                    return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
                }
            }

            public static string Decrypt2Str(string text, string key)
            {
                using (Aes aes = Create(key))
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    // Surrounding whitespace is trimmed before decoding. Input that is not Base64
                    // throws here instead of returning a value.
                    byte[] data = Convert.FromBase64String(text.Trim());
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
                }
            }

            private static Aes Create(string key)
            {
                byte[] k = Encoding.UTF8.GetBytes(key ?? string.Empty);
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // SHA-256 gives 32 bytes, which selects AES-256. MD5 gives 16 bytes, exactly the
                // block size that the IV needs.
                aes.Key = SHA256.HashData(k);
                aes.IV = MD5.HashData(k);
                return aes;
            }
        }

        /// <summary>
        /// MD5 摘要，结果为小写十六进制
        /// </summary>
        public static class Md5
        {
            public static string ComputeHash(string text)
            {
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                // Each byte becomes two lowercase hex digits, so the result is always 32
                // characters long; for example, byte 10 gives "0a".
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
