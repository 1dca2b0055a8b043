/*
 * Non-V2 base for HTTP timing events that identifies the SDK by a fixed name and version constant.
 * It stores the call's URL, UTC start time and latency in milliseconds, each set once through the
 * constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Melretix.Metronome.Abstractions;

namespace Telrania.Http.Metronome.Events
{
    [Obsolete("This event is unused and will be removed. Use events from V2 namespace instead.")]
    public abstract class HttpCallBase : IMetronomeEvent
    {
        public string SdkName => "Telrania.Http";

        public string SdkVersion => SdkVersionValue;

        // ReSharper disable once MemberCanBePrivate.Global, ConvertToConstant.Global
        public const string SdkVersionValue = "2.1.0";

        public string Url { get; }

        public DateTime StartTimeUtc { get; }

        public long LatencyMs { get; }

        protected HttpCallBase(string url, DateTime startTimeUtc, long latencyMs)
        {
            Url = url;
            StartTimeUtc = startTimeUtc;
            LatencyMs = latencyMs;
        }

    }
}
