/*
 * Holds two string helpers: one joins a base address to a relative path with exactly one slash
 * between them, and one computes a hash that depends only on the string's characters.
 */
using System;

namespace ClientLibraries.Common.Extensions
{
    public static class StringExtensions
    {
        public static string CombineUriToString(this string baseUri, string relativeUrl)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException(nameof(baseUri));
            }

            if (relativeUrl == null)
            {
                throw new ArgumentNullException(nameof(relativeUrl));
            }

            return baseUri.TrimEnd('/') + '/' + relativeUrl.TrimStart('/');
        }

        /// <summary>
        /// Announcement: change in GetPersistentHash algorithm will break already stored data
        /// </summary>
        /// <returns>persistent hashcode (result is guaranteed to be the same on different runs)</returns>
        public static int GetPersistentHash(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }

            int hash1 = 352654597;
            int hash2 = hash1;

            // Even-indexed characters feed hash1 and odd-indexed ones feed hash2. An odd-length
            // string breaks after its last character, and an empty string returns a value built
            // from the seeds alone.
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1)
                {
                    break;
                }

                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }
    }
}
