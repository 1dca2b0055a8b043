/*
 * Configures and feeds the Sentry SDK for crash reporting. Initialize sets up Sentry with a cache
 * directory under the game directory and a before-send hook. That hook attaches the latest log and
 * recent HTTP responses to each event, and for events that pass an eligibility filter it raises
 * CrashSent, which the constructor relays to the root event aggregator. The log target, event
 * aggregator and dynamic config arrive through setters, after which session changes update the
 * Sentry user and stage tag, and Dispose detaches the listener.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Core.Storage;
using Sentry;
using Slots.Common.Authentication;
using Slots.Common.Sentry;
using Slots.Common.Utils.Http;
using XLog;
using XLog.NET.Targets;
using Slots.Common.Analytics.EventStreaming.Loading;
using Slots.Common.Config;

namespace Slots.Common
{
    public class SentryHandler : ISentryHandler, IListener<AuthenticationSessionChangedEvent>, IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SentryHandler));
        private IEventAggregator _eventAggregator;
        private IDynamicConfig _dynamicConfig;

        private SyncFileTarget _logFileTarget;
        protected readonly string _dsn;
        private readonly string _gameDirPath;

        /// <summary>
        /// A sample rate of 1.0 keeps every error event.
        /// </summary>
        private const float SAMPLE_RATE = 1.0f;
        private const long LOG_FILE_IN_BYTES = 10485760; // 10 Mb 
        private const string EXCEPTION_WITHOUT_STACKTRACE = "EXCEPTION_WITHOUT_STACKTRACE";
        /// <summary>
        /// Events whose SDK name is in this list do not raise CrashSent, though Sentry still sends
        /// them.
        /// </summary>
        private static readonly List<string> NotEligibleSdks = new List<string>()
        {
            "sentry.java.android.dotnet",
            "sentry.native.android.dotnet",
            "sentry.native.dotnet",
            "sentry.cocoa.net"
        };
        /// <summary>
        /// The empty initial handler lets CrashSent be invoked without a null check.
        /// </summary>
        protected event Action<string> CrashSent = _ => {};

        public SentryHandler(string dsn, string gameDirPath, RootEventAggregator rootEventAggregator)
        {
            // The handler is static and is added once per instance without ever being removed.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            _dsn = dsn;
            _gameDirPath = gameDirPath;
            // Every crash notice raised here is passed on to the root aggregator's CrashSent.
            CrashSent += rootEventAggregator.CrashSent.Raise;
        }
        
        /// <summary>
        /// Decides whether an event counts as a crash for CrashSent; it filters only that notice,
        /// not what Sentry sends. It excludes events with no exception, unobserved-exception
        /// messages, error breadcrumbs mentioning ApplicationNotResponding or App Hanging,
        /// WebExceptions whose message contains Canceled, and the listed SDKs.
        /// </summary>
        private Func<SentryEvent, bool> IsEligibleForEventStream => @event =>
            {
                // do not count unobserved exceptions sent from Java-side
                // or apps hanging and NotRespondings that are also triggered in sentry side instead
                if (@event.Exception == null || @event.Exception != null && (@event.Exception.Message.Contains("unobserved exception")
                                                                        || @event.Breadcrumbs.Any(x =>
                                                                            x.Type == "Error" && ((x.Message?.Contains("ApplicationNotResponding") ?? false) || (x.Message?.Contains("App Hanging") ?? false)))
                                                                        || @event.Exception is System.Net.WebException && @event.Exception.Message.Contains("Canceled")
                                                                        || NotEligibleSdks.Contains(@event.Sdk?.Name ?? string.Empty)))
                    return false;
                return true;
            };

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Info($"TaskScheduler.UnobservedTaskException. UtcNow is {DateTime.UtcNow:s}.", e.Exception);
            // SetObserved stops the task scheduler from treating the exception as unhandled.
            e.SetObserved();
        }

        public virtual void Initialize()
        {
            InitSentry();
        }

        public void CaptureException(Exception ex)
        {
            SentrySdk.CaptureException(ex, scope => scope.SetTag("crash", "managed"));
            // Flushing right after the capture pushes the event out at once rather than leaving it
            // queued.
            SentrySdk.Flush();
        }

        public void CaptureExceptionWithTags(Exception ex, Action<Action<string, string>> setTags)
        {
            SentrySdk.CaptureException(ex, PrepareCaptureException);
            SentrySdk.Flush();

            void PrepareCaptureException(Scope scope)
            {
                // The caller receives scope.SetTag as a setter and can add any number of tags,
                // which apply only to this event's scope.
                setTags(scope.SetTag);
            }
        }

        public void SetLogFileTarget(SyncFileTarget target) => _logFileTarget = target;

        public void SetTag(string tagName, string tagValue) => SentrySdk.ConfigureScope(scope => scope.SetTag(tagName, tagValue));

        public void UnsetTag(string tagName) => SentrySdk.ConfigureScope(scope => scope.UnsetTag(tagName));

        public void SetEventAggregator(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Registers for AuthenticationSessionChangedEvent. Dispose relies on this method
            // having been called.
            _eventAggregator.AddListener(this);
        }

        public void SetDynamicConfig(IDynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        /// <summary>
        /// _dynamicConfig must be set through SetDynamicConfig before the first session change
        /// arrives.
        /// </summary>
        public void Handle(AuthenticationSessionChangedEvent message)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser { Id = message.SessionInfo.userDbId.ToString() };
                scope.SetTag("stage_name", _dynamicConfig.StageName);
            });
        }

        /// <summary>
        /// Returns the held responses under a "Last responses:" header as UTF-8 bytes, or null when
        /// nothing is held, in which case OnBeforeSend adds no attachment.
        /// </summary>
        private byte[] GetLastHttpReponses()
        {
            var lastResponses = HttpResponseHolder.GetLastResponses();
            if (!string.IsNullOrEmpty(lastResponses))
            {
                var responsesText = string.IsNullOrEmpty(lastResponses)
                    ? string.Empty
                    : $"{Environment.NewLine}Last responses:{Environment.NewLine}{lastResponses}";
                
                return System.Text.Encoding.UTF8.GetBytes(responsesText);
            }

            return null;
        }

        private SentryEvent OnBeforeSend(SentryEvent @event, SentryHint hint)
        {
            try
            {
                // Log files
                if (_logFileTarget != null)
                {
                    // Attach last log archive
                    var lastLogs = _logFileTarget.GetLastLogs(1, LOG_FILE_IN_BYTES); // last, 10 Mb         
                    // Only the most recent archive is requested, capped at LOG_FILE_IN_BYTES, and
                    // it is attached only if it exists and is non-empty.
                    if (lastLogs != null && lastLogs.Length > 0 && lastLogs[0] != null && lastLogs[0].Length > 0)
                    {
                        hint.AddAttachment(lastLogs[0], "Log.log", AttachmentType.Default, "text/plain");
                    }
                }
                
                byte[] lastHttpResponses = GetLastHttpReponses();
                if (lastHttpResponses != null && lastHttpResponses.Length > 0)
                {
                    hint.AddAttachment(lastHttpResponses, "LastHttpResponses.log", AttachmentType.Default, "text/plain");
                }

                // CrashSent receives the stack trace, or EXCEPTION_WITHOUT_STACKTRACE when the
                // exception has none.
                if (IsEligibleForEventStream(@event))
                    CrashSent(@event.Exception?.StackTrace ?? EXCEPTION_WITHOUT_STACKTRACE);
                
            }
            catch (Exception ex)
            {
                // An error while attaching is logged and the event is still returned, so
                // attachment problems never block a report.
                Log.Error("Failed to add log file to Sentry event", ex);
            }
            // Returning the event means this hook never drops events.
            return @event;
        }

        protected void InitSentry(Action<SentryOptions> configure = null)
        {
            try
            {
                // Sentry's offline cache lives in a subdirectory of the game directory, which is
                // created if it does not exist.
                IDirectory storageDirectory = new XStorage().OpenDirectory(_gameDirPath);
                var cacheDirectory = storageDirectory.Subdirectory("SentryCacheDirectory");
                if (!cacheDirectory.Exists)
                {
                    cacheDirectory.Create();
                }

                // The caller's configure action runs after the defaults are set, so it can
                // override any of them.
                SentrySdk.Init(options =>
                {
                    options.Dsn = _dsn;
                    options.Environment = GetSentryEnvironment();
                    options.SampleRate = SAMPLE_RATE;
                    options.IsGlobalModeEnabled = true;
                    options.AutoSessionTracking = true;
                    options.CacheDirectoryPath = cacheDirectory.Path;
                    options.StackTraceMode = StackTraceMode.Enhanced;
                    options.SetBeforeSend(OnBeforeSend);

                    //Some additional configuration
                    configure?.Invoke(options);
                });

                // These tags are set on the scope after Init, so later events carry them.
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("lobby_version", "n/a");
                    scope.SetTag("loadingFunnelId", LoadingFunnelIdProvider.GetLoadingFunnelId());
                });
            }
            catch (Exception ex)
            {
                // An initialization error is only logged, and the caller continues without an
                // exception.
                Log.Error("Failed to initialize Sentry", ex);
            }
        }

        // Sentry Environment
        private string GetSentryEnvironment()
        {
            return "production"; // For now, we only have production env on all platforms
        }

        public void Dispose() {
            // SetEventAggregator must have run first. The final flush pushes out any pending
            // events.
            _eventAggregator.RemoveListener(this);
            SentrySdk.Flush();
        }
    }
}
