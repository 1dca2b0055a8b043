// Stand-in for the Android options of Sentry's package (Sentry.Android), which its Android build alone
// holds: each SentryOptions' Android options keep when LogCat's lines would go with an event. No device
// log stands on this host, so no LogCat line is attached.
using System.Runtime.CompilerServices;

namespace Sentry.Android
{
    /// <summary>When LogCat's lines go with an event.</summary>
    public enum LogCatIntegrationType
    {
        None,
        Unhandled,
        Errors,
        All
    }

    /// <summary>The Android options of one SentryOptions.</summary>
    public sealed class AndroidOptions
    {
        public LogCatIntegrationType LogCatIntegration { get; set; } = LogCatIntegrationType.None;

        public int LogCatMaxLines { get; set; } = 1000;
    }

    public static class SentryOptionsAndroidExtensions
    {
        private static readonly ConditionalWeakTable<SentryOptions, AndroidOptions> Options = new ConditionalWeakTable<SentryOptions, AndroidOptions>();

        extension(SentryOptions options)
        {
            /// <summary>The options' Android part.</summary>
            public AndroidOptions Android => Options.GetValue(options, _ => new AndroidOptions());
        }
    }
}
