using System;
using Core.Http;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The program's HTTP settings: a 60 second timeout and compressed responses accepted.
    /// </summary>
    public class ClientHttpSettings : IClientHttpSettings
    {
        public HttpSettings CoreHttpSettings { get; } = new HttpSettings
        {
            HttpTimeout = TimeSpan.FromSeconds(60),
            IsCompressionGzipEnabled = true,
            IsCompressionDeflateEnabled = true
        };

        public int[] MinimalResponseTimesInMs { get; } = new int[0];

        public int NetworkCheckIntervalMs { get; } = 10000;
    }
}
