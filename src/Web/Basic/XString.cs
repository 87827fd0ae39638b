/*
 * String helpers for DES encryption with a text key, MD5 hex digests, and the filters pages use to
 * clean user input and shorten text. Encryption and decryption derive the same key and IV from the
 * key string, so any two machines that share the key string can read each other's hex output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 字符串加密与过滤
    /// </summary>
    public static class XString
    {
        // 由密钥字符串取得 DES 的 key 与 IV
        private static DES CreateDES(string key)
        {
            byte[] hash;
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // The 16-byte MD5 of the key string is split in two: the first 8 bytes become the
                // DES key and the last 8 the IV, so the same text and key always give the same
                // output.
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
            DES des = DES.Create();
            byte[] k = new byte[8];
            byte[] iv = new byte[8];
            Array.Copy(hash, 0, k, 0, 8);
            Array.Copy(hash, 8, iv, 0, 8);
            des.Key = k;
            des.IV = iv;
            return des;
        }

        /// <summary>
        /// DES 加密，输出大写十六进制(不含空格)
        /// </summary>
        public static string DESEncrypt(string text, string key)
        {
            using (DES des = CreateDES(key))
            using (ICryptoTransform t = des.CreateEncryptor())
            {
                byte[] input = Encoding.UTF8.GetBytes(text ?? "");
                // DES.Create defaults to CBC with PKCS7 padding, so the output is a whole number
                // of 8-byte blocks: a 5-byte input becomes 8 bytes, which is 16 hex characters.
                byte[] output = t.TransformFinalBlock(input, 0, input.Length);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in output)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// DES 解密，无法解密时返回空串
        /// </summary>
        public static string DESDecrypt(string text, string key)
        {
            try
            {
                // Valid input has 16 hex characters per block, so shorter or ragged text is
                // rejected before decoding.
                if (text == null || text.Length < 16 || text.Length % 16 != 0)
                {
                    return "";
                }
                byte[] input = new byte[text.Length / 2];
                for (int i = 0; i < input.Length; i++)
                {
                    input[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                }
                using (DES des = CreateDES(key))
                using (ICryptoTransform t = des.CreateDecryptor())
                {
                    byte[] output = t.TransformFinalBlock(input, 0, input.Length);
                    // The strict UTF-8 decoder throws on invalid bytes, so a wrong key or
                    // corrupted text usually ends as an empty string rather than garbage.
                    return new UTF8Encoding(false, true).GetString(output);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string MD5(string text)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                {
                    // Lower-case hex, always 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 只保留数字
        /// </summary>
        public static string PureNumber(string text)
        {
            return Regex.Replace(text ?? "", "[^0-9]", "");
        }

        /// <summary>
        /// 搜索词：去掉 &lt; &gt; ' " \ 与控制字符，连续空白合为一个空格
        /// </summary>
        public static string PureSearchText(string text)
        {
            string s = Regex.Replace(text ?? "", "[<>'\"\\\\]", "");
            // Whitespace is collapsed before control characters are removed, so tabs and newlines
            // turn into spaces rather than vanishing.
            s = Regex.Replace(s, "\\s+", " ");
            s = Regex.Replace(s, "\\p{Cc}", "");
            return s.Trim();
        }

        /// <summary>
        /// 纯文本：去掉标记、引号与换行，可放入属性或脚本字符串
        /// </summary>
        public static string PureText(string text)
        {
            string s = Regex.Replace(text ?? "", "<[^>]*>", "");
            return Regex.Replace(s, "[<>'\"\\\\\\r\\n]", "");
        }

        public static string Trunc(string text, int length)
        {
            // Length counts UTF-16 chars, and a cut string grows by three: Trunc("abcdef", 4)
            // gives "abcd...".
            if (text == null || text.Length <= length)
            {
                return text ?? "";
            }
            return text.Substring(0, length) + "...";
        }
    }
}
