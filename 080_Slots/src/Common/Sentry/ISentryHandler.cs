using System;
using Slots.Common.Config;
using XLog.NET.Targets;

namespace Slots.Common.Sentry
{
    /// <summary>
    /// Crash reporting: crashes and captured exceptions go to Sentry with the log file, tagged with
    /// the session.
    /// </summary>
    public interface ISentryHandler
    {
        void Initialize();

        void CaptureException(Exception ex);

        void CaptureExceptionWithTags(Exception ex, Action<Action<string, string>> setTags);

        void SetLogFileTarget(SyncFileTarget target);

        void SetTag(string tagName, string tagValue);

        void UnsetTag(string tagName);

        void SetEventAggregator(IEventAggregator eventAggregator);

        void SetDynamicConfig(IDynamicConfig dynamicConfig);
    }
}
