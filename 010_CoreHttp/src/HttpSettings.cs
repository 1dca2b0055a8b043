/*
 * Holds HTTP client options: a timeout with a ten-second floor and two compression flags.
 */
using System;

namespace Core.Http
{
    /// <summary>
    /// Timeout starts at the declared default until HttpTimeout is set.
    /// </summary>
    public class HttpSettings
    {
        /// <summary>
        /// Uses a constant declared below; C# constants can be referenced before their declaration.
        /// </summary>
        private TimeSpan _httpTimeout = TimeSpan.FromSeconds(DefaultHttpTimeoutInSeconds);
        private const int MinimumHttpTimeoutInSeconds = 10;

        private const int DefaultHttpTimeoutInSeconds = 60;

        public TimeSpan HttpTimeout
        {
            get { return _httpTimeout; }
            set
            {
                // Values below the floor are clamped: 5 s, zero or a negative span store 10 s,
                // while 30 s is stored as given.
                if (value.TotalSeconds < MinimumHttpTimeoutInSeconds)
                {
                    _httpTimeout = TimeSpan.FromSeconds(MinimumHttpTimeoutInSeconds);
                }
                else
                {
                    _httpTimeout = value;
                }
            }
        }

        public bool IsCompressionGzipEnabled { get; set; }

        public bool IsCompressionDeflateEnabled { get; set; }
    }
}
