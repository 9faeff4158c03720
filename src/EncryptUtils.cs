/*
 * Hashes the UTF-8 bytes of the text with MD5 and returns the digest as lowercase hex, two
 * characters per byte, so any input gives 32 characters; each call disposes its own MD5 instance.
 */
using System.Security.Cryptography;
using System.Text;

namespace Selvovio.CCManage.Main
{
    public class EncryptUtils
    {
        /// <summary>
        /// 文本UTF-8字节的MD5,以小写十六进制表示
        /// </summary>
        public static string MD5Encrypt(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder builder = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
