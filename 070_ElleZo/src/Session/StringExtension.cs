namespace ElleZo.Session
{
    using System;
    using System.Globalization;

    internal static class StringExtension
    {
        /// <summary>
        /// Reads a lifetime in seconds, counted from now, as a local expiry time.
        /// </summary>
        public static DateTime ToExpirationTime(this string expiresIn)
        {
            return DateTime.Now + TimeSpan.FromSeconds(long.Parse(expiresIn, CultureInfo.InvariantCulture));
        }
    }
}
