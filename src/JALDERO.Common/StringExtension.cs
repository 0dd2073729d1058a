/*
 * Compares the MD5 of a string's UTF-8 bytes, written as hex, with a given hash; null input is
 * hashed as "" and case is ignored.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JALDERO.Common
{
    public static class StringExtension
    {
        /// <summary>
        /// input的MD5(十六进制)是否等于hash
        /// </summary>
        public static bool VerifyMd5Hash(this string input, string hash)
        {
            using (var md5 = MD5.Create())
            {
                // BitConverter writes "AB-CD-…", so the dashes are removed to get plain 32-digit
                // hex.
                var hex = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""))).Replace("-", "");
                return string.Equals(hex, hash, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
