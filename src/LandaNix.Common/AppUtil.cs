/*
 * Encrypts and decrypts settings passwords with AES-256 in CBC mode. Each call builds a fresh Aes
 * from CreateAes and pushes the data through Transform. Key and IV depend only on
 * SysParam.ProductName, so equal inputs always give equal ciphertext.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LandaNix
{
    /// <summary>
    /// 配置中保存的密码用 AES 加密。
    /// </summary>
    public static class AppUtil
    {
        public static byte[] AESEncrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                return Transform(transform, data);
            }
        }

        public static byte[] AESDecrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                return Transform(transform, data);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, which makes a 256-bit key; MD5 below gives the 16 bytes
                // AES needs for an IV.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(SysParam.ProductName + "-Config"));
            }
            using (MD5 md5 = MD5.Create())
            {
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(SysParam.ProductName));
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // ToArray is read only after the CryptoStream is disposed, because disposing
                // writes the final padded block; decrypting bad data can throw at that point.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
