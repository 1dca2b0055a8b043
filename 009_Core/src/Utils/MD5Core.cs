using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Utils
{
    /// <summary>
    /// MD5 digests as hex strings.
    /// </summary>
    public static class MD5Core
    {
        /// <summary>
        /// The MD5 of the string's UTF-8 bytes, as 32 lower-case hex digits.
        /// </summary>
        public static string GetHashString(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }
    }
}
