using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 加密工具：MD5 摘要、DES 加解密
    /// </summary>
    public class EncrypUtil
    {
        // DES 密钥与向量（8 字节）
        private const string DESKey = "CaldaVel";
        private const string DESIV = "CXPPT@20";

        /// <summary>
        /// 32 位 MD5（小写十六进制），登录密码用
        /// </summary>
        public static string MD5Encrypt32(string value)
        {
            return MD5Encrypt32(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// 32 位 MD5（小写十六进制），分片上传校验用
        /// </summary>
        public static string MD5Encrypt32(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// 文件的 MD5（小写十六进制）
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(file));
            }
        }

        public static string GetMD5FromFile(string fileName)
        {
            return GetMD5HashFromFile(fileName);
        }

        public static string GetFileMD5(string fileName)
        {
            return GetMD5HashFromFile(fileName);
        }

        /// <summary>
        /// DES 加密，返回 Base64
        /// </summary>
        public static string DESEncrypt(string value)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Encoding.UTF8.GetBytes(DESKey), Encoding.UTF8.GetBytes(DESIV)))
            {
                byte[] input = Encoding.UTF8.GetBytes(value);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        /// <summary>
        /// DES 解密（Base64 密文）
        /// </summary>
        public static string DESDecrypt(string value)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Encoding.UTF8.GetBytes(DESKey), Encoding.UTF8.GetBytes(DESIV)))
            {
                byte[] input = Convert.FromBase64String(value);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
