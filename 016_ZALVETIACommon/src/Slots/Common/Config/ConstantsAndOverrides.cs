using System;

namespace Slots.Common.Config
{
    /// <summary>
    /// Constants the game shares and the values its start may override.
    /// </summary>
    public static class ConstantsAndOverrides
    {
        /// <summary>
        /// The folder that downloaded content is kept in (the platform's game folder).
        /// </summary>
        public static string ExternalContentFolder { get; set; }

        /// <summary>
        /// The base of the server's timestamps (milliseconds after it): the Unix epoch, in UTC.
        /// </summary>
        public static DateTime UnixTime => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
