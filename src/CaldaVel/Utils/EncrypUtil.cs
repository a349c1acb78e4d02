/*
 * Produces lowercase hexadecimal MD5 digests of strings, byte arrays and files, and protects
 * strings for the current Windows user. Encryption always uses DPAPI and returns Base64.
 * Decryption tries DPAPI first; when that throws CryptographicException, it falls back to the
 * built-in DES key and vector so values saved in the older form can still be read. All three
 * file-digest methods end in GetMD5HashFromFile, and every digest passes through ToHex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 加密工具：MD5 摘要、按当前用户加解密
    /// </summary>
    public class EncrypUtil
    {
        // 旧版 DES 密钥与向量（8 字节）：只用来读出之前保存的账号信息
        private const string DESKey = "CaldaVel";
        private const string DESIV = "CXPPT@20";

        /// <summary>
        /// 32 位 MD5（小写十六进制），登录密码用
        /// </summary>
        public static string MD5Encrypt32(string value)
        {
            // The string is hashed as UTF-8 bytes, so the same text gives the same digest whatever
            // the system code page. value must not be null.
            return MD5Encrypt32(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// 32 位 MD5（小写十六进制），分片上传校验用
        /// </summary>
        public static string MD5Encrypt32(byte[] bytes)
        {
            // The 16-byte hash becomes 32 hex characters.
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
            // FileShare.ReadWrite allows the read while another handle has the file open for
            // writing; the hash covers the bytes on disk at the moment of reading.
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
        /// 按当前 Windows 用户加密（DPAPI，密钥不在程序中），返回 Base64；保存的账号信息用
        /// </summary>
        public static string EncryptForUser(string value)
        {
            byte[] input = Encoding.UTF8.GetBytes(value);
            // No extra entropy is used, and the result can only be unprotected under the same
            // Windows user profile.
            return Convert.ToBase64String(ProtectedData.Protect(input, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// 按当前 Windows 用户解密（Base64 密文）；之前以 DES 保存的仍按 DES 读出，下次保存时改为按用户加密
        /// </summary>
        public static string DecryptForUser(string value)
        {
            // Input that is not Base64 throws FormatException here, before either decryption is
            // tried.
            byte[] input = Convert.FromBase64String(value);
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(input, null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                // If DES decryption also fails, its exception propagates to the caller.
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                using (ICryptoTransform decryptor = des.CreateDecryptor(Encoding.UTF8.GetBytes(DESKey), Encoding.UTF8.GetBytes(DESIV)))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
                }
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                // "x2" pads each byte to two digits, e.g. 10 becomes "0a".
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
