/*
 * Watches for main-thread freezes on Android, stores each detected ANR together with
 * activity-lifecycle context, and reports whatever is stored when monitoring starts.
 * StartMonitoring creates and starts the watchdog and attaches OnAppNotResponding to its
 * AppNotResponding event. It then reads every entry in AndroidAnrStorage, reports each through
 * EventStreamAnrReporter, deletes it and raises AnrOccurredInPreviousSession. A detected ANR is
 * not sent straight away: it is enriched with the tracker's current state, recent activity events
 * and time since app start, may get a tail of the in-memory log, and is written to storage.
 * StopMonitoring detaches the handler and disposes the watchdog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Android;
using ZALVETIA.Common.Analytics.ANRs;
using ZALVETIA.Common.Analytics.ANRs.Settings;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Events;
using Slots.Common.FeatureChecker;
using XLog;

namespace ZALVETIA.Android.Common.ANRs;

internal class AndroidAnrHandler: IListener<AndroidAnrSleepCheatEvent>
{
    private readonly Logger _logger = LogManager.Default.GetLogger<AndroidAnrHandler>();
    private readonly AndroidAnrStorage _anrStorage;
    private readonly EventStreamAnrReporter _anrReporter;
    private readonly IAnrReportingSettings _settings;
    private readonly IEventAggregator _eventAggregator;
    private readonly AndroidMainActivityStateTracker _activityStateTracker;
    private readonly ILobbyV2Checker _lobbyV2Checker;

    /// <summary>
    /// Null until StartAnrMonitoring succeeds, and it stays null if the watchdog constructor
    /// throws; StopMonitoring allows for both cases.
    /// </summary>
    private AndroidAnrWatchDog _anrWatchDogThread;

    public AndroidAnrHandler(
        IEventStream eventStream, IAnrReportingSettings anrReportingSettings, IEventAggregator eventAggregator,
        AndroidMainActivityStateTracker activityStateTracker, ILobbyV2Checker lobbyV2Checker)
    {
        _anrStorage = new AndroidAnrStorage();
        _settings = anrReportingSettings;
        _eventAggregator = eventAggregator;
        _activityStateTracker = activityStateTracker;
        // The device name is the manufacturer and model joined by a single space character, and
        // the same value goes into every report this reporter sends.
        var deviceName = global::Android.OS.Build.Manufacturer + ' ' + global::Android.OS.Build.Model;
        _anrReporter = new EventStreamAnrReporter(eventStream, deviceName);
        _lobbyV2Checker = lobbyV2Checker;
        // Registers for aggregator messages as soon as the handler is constructed, before
        // StartMonitoring is called.
        _eventAggregator.AddListener(this);
    }

    /// <summary>
    /// Each step catches and logs its own exceptions, so a watchdog start failure does not stop
    /// stored reports from being sent. When sending runs on a background task, the logged elapsed
    /// time covers only the synchronous part.
    /// </summary>
    public void StartMonitoring()
    {
        var stopwatch = Stopwatch.StartNew();

        _logger.Info("Initialize ANR monitoring.");
        StartAnrMonitoring();
        RunAnrReportsSending();

        stopwatch.Stop();
        _logger.Info($"Elapsed {stopwatch.Elapsed.TotalMilliseconds:F3} ms to initialize anr monitoring.");
    }

    /// <summary>
    /// Runs from the watchdog's AppNotResponding event on whichever thread raises it. Any exception
    /// is logged and swallowed, and that ANR is then simply not stored.
    /// </summary>
    private void OnAppNotResponding(AndroidAnrModel anr)
    {
        try
        {
            var stopwatch = Stopwatch.StartNew();

            // Activity state tracking could potentially miss some of the lifecycle events
            // so we need to get the latest state and latest activity events since last anr response.
            ActivityState appState = _activityStateTracker.CurrentState;
            // Events since anr.LastResponseTime let SendAnrReports see an OnStop or OnDestroy that
            // happened during the freeze, even if the current state no longer shows it.
            IReadOnlyList<ActivityStateEvent> activityStateEvents = _activityStateTracker.GetLatestActivityStates(anr.LastResponseTime);
            anr.ActivityStateWhenAnrDetected = appState;
            anr.ActivityEventsSinceLastResponse = activityStateEvents;
            anr.OccuredAfterTime = _activityStateTracker.SinceAppStart;

            // Logs are attached before Write so the stored record contains them; the flush
            // afterwards only happens when client logs are reported separately.
            AttachClientLogsIfNecessary(anr);
            _anrStorage.Write(anr);
            FlushClientLogsIfNecessary();

            stopwatch.Stop();
            _logger.Info($"Elapsed {stopwatch.Elapsed.TotalMilliseconds:F3} ms for writing anr reports.");
        }
        catch (Exception e)
        {
            _logger.Error($"Error during saving ANR report.", e);
        }
    }

    public void StopMonitoring()
    {
        _logger.Info("Stop ANR monitoring.");
        // Unsubscribing before Dispose means no further AppNotResponding notifications reach this
        // handler.
        if (_anrWatchDogThread != null)
            _anrWatchDogThread.AppNotResponding -= OnAppNotResponding;
        _anrWatchDogThread?.Dispose();
    }

    private void Sleep()
    {
    }

    [Conditional("DEBUG")]
    private static void ConditionalDisableAnrHandling(AndroidAnrWatchDog anrWatchDogThread)
    {
        anrWatchDogThread.SkipANRsDuringDebugging = true;
    }

    private void StartAnrMonitoring()
    {
        try
        {
            // The wait time and daemon-thread flag come from the reporting settings. The handler
            // is attached before Start so no detection raised after starting is missed.
            _anrWatchDogThread =
                new AndroidAnrWatchDog(_settings.TimeToWait, _settings.UseDaemonThread, _lobbyV2Checker);
            _anrWatchDogThread.AppNotResponding += OnAppNotResponding;
            _anrWatchDogThread.Start();
            _logger.Info("ANR monitoring started.");
        }
        catch (Exception e)
        {
            _logger.Error("Failed to start ANR monitoring.", e);
        }
    }

    /// <summary>
    /// Reads the content of the configured InMemoryBufferTarget and keeps only its final
    /// AttachedClientLogsMaxSymbolsCount characters. For example, with a 5000-character buffer and
    /// a limit of 2000, Substring(3000) keeps the last 2000. If no such target is configured,
    /// ClientLog is left unchanged.
    /// </summary>
    private void AttachClientLogsIfNecessary(AnrModel anr)
    {
        if (!_settings.ShouldAttachClientLogsToAnr)
        {
            return;
        }

        var maxLogSize = _settings.AttachedClientLogsMaxSymbolsCount;

        // Flushes first so that entries still queued reach the buffer before it is read.
        LogManager.Default.Flush();
        LogManager.Default.Config.Configure(targetConfigs =>
        {
            var inMemoryTarget = targetConfigs.FirstOrDefault(c => c.Target is XLog.NET.Targets.InMemoryBufferTarget)
                ?.Target as XLog.NET.Targets.InMemoryBufferTarget;

            if (inMemoryTarget != null)
            {
                var content = inMemoryTarget.GetContents();
                if (content.Length > maxLogSize)
                {
                    content = content.Substring(content.Length - maxLogSize);
                }

                anr.ClientLog = content;
            }
        });
    }

    private void FlushClientLogsIfNecessary()
    {
        if (!_settings.ShouldReportClientLogsSeparately)
        {
            return;
        }

        LogManager.Default.Flush();
    }

    /// <summary>
    /// An ANR is reported as a freeze during pause when the activity was OnStop or OnDestroy at
    /// detection, or when any event since the last response had one of those states; otherwise it
    /// is reported as a normal ANR. Deletion follows reporting, so a reporter exception ends the
    /// loop and leaves that entry and all later ones in storage.
    /// </summary>
    private void SendAnrReports()
    {
        try
        {
            var stopwatch = Stopwatch.StartNew();

            foreach (var anr in _anrStorage.ReadAll())
            {
                if (anr.ActivityStateWhenAnrDetected == ActivityState.OnStop
                    || anr.ActivityStateWhenAnrDetected == ActivityState.OnDestroy
                    || (anr.ActivityEventsSinceLastResponse != null
                        && anr.ActivityEventsSinceLastResponse.Any(s => s.State == ActivityState.OnStop ||
                                                                        s.State == ActivityState.OnDestroy)))
                {
                    _logger.Info(
                        $"Main thread freeze during pause. Reporting and deleting ANR #{anr.OrdinalNumber} with id {anr.GetId()} from {anr.OccuredTime:G}.");

                    _anrReporter.ReportMainThreadFreezeDuringPause(anr);
                }
                else
                {
                    _logger.Info(
                        $"Reporting and deleting ANR #{anr.OrdinalNumber} with id {anr.GetId()} from {anr.OccuredTime:G}.");

                    _anrReporter.ReportAnr(anr);
                }

                _anrStorage.Delete(anr);
                // Raised once per report through the shared aggregator, after that report has been
                // deleted.
                AnrReportingEventAggregator.SharedInstance.AnrOccurredInPreviousSession.Raise(anr);
            }

            stopwatch.Stop();
            _logger.Info($"Elapsed {stopwatch.Elapsed.TotalMilliseconds:F3} ms for sending anr reports.");
        }
        catch (Exception e)
        {
            _logger.Error("Failed to send ANR reports.", e);
        }
    }

    private void RunAnrReportsSending()
    {
        // The background task is fire-and-forget; SendAnrReports catches its own exceptions, so
        // nothing surfaces from the task.
        if (_settings.ShouldReportFromBackgroundThread)
        {
            Task.Run(SendAnrReports);
        }
        else
        {
            SendAnrReports();
        }
    }

    public void Handle(AndroidAnrSleepCheatEvent message)
    {
        Sleep();
    }
}
