/*
 * Builds a diagnostic report when an input event may have caused an ANR. The report covers the
 * event type, pointer touch data, the top stage, the navigation views, the blocking action queue,
 * held tagged locks and the threading state. It is logged as a warning first. If the feature flag
 * is on, a screenshot result and the log upload status are appended. The full text is then written
 * to the event stream as an InputTimeout event. Any exception during collection is caught and
 * logged, so callers never see a failure.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Events;
using ZALVETIA.Common.Analytics;
using ZALVETIA.Common.Stages;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.BlockingAction;
using Slots.Common.FeatureChecker;
using Slots.Common.Helpers;
using Slots.Common.Navigation;
using Slots.Common.Scene.Components;
using Slots.Common.StagesBase;
using Slots.Common.Utils;
using XLog;

namespace ZALVETIA.Android.Common.ANRs.Utils
{
    public class TouchDebuggerLogger : ITouchDebuggerLogger
    {
        private readonly IEventStream _eventStream;
        private readonly IStageManager _stageManager;
        private readonly INavigationStackService _navigationStackService;
        private readonly ScreenshotBuilder _screenshotBuilder;
        private readonly ILogSender _logSenderController;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly Logger
            _logger = LogManager.Default.GetLogger(nameof(TouchDebuggerLogger), null);

        public TouchDebuggerLogger(
            IEventStream eventStream,
            IStageManager stageManager,
            INavigationStackService navigationStackService,
            ILogSender logSenderController,
            ScreenshotBuilder screenshotBuilder,
            IFeaturesChecker featuresChecker)
        {
            _eventStream = eventStream;
            _stageManager = stageManager;
            _navigationStackService = navigationStackService;
            _logSenderController = logSenderController;
            _screenshotBuilder = screenshotBuilder;
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// Each access queries the features checker again, so the reported flag value and the
        /// branch below come from separate calls.
        /// </summary>
        private bool AdditionalDataFeatureEnabled => _featuresChecker.IsEnabled(FeatureType.ANR_DEBUGGER_ADDITIONAL_DATA);

        /// <summary>
        /// Because the method is async void, callers cannot await it. Control returns to the caller
        /// at the first await, which is reached only when the additional-data feature is enabled.
        /// </summary>
        public async void LogAdditionalData(Event e)
        {
            try
            {
                var mergedAdditionalData = new StringBuilder();

                // A null event still produces a report with stage, queue and lock data; only the
                // event-specific lines are skipped.
                if (e != null)
                {
                    mergedAdditionalData.AppendLine($"Potential ANR with event {e.GetType().FullName}");

                    if (e is AbstractPointerEvent pointerEvent)
                    {
                        // Touch may be null, so the null-conditional operator leaves
                        // ScreenLocation blank instead of throwing.
                        mergedAdditionalData.AppendLine($"PointerEvent: {pointerEvent.Touch}, ScreenLocation: {pointerEvent.Touch?.ScreenLocation}");
                    }
                }

                mergedAdditionalData.AppendLine($"Top Stage: {_stageManager.TopStage?.GetType().Name ?? "-"}");
                mergedAdditionalData.AppendLine("All views:");
                // The view list comes entirely from the navigation service's ToString output.
                mergedAdditionalData.AppendLine($"{_navigationStackService}");
                mergedAdditionalData.AppendLine(Environment.NewLine);

                mergedAdditionalData.AppendLine($"Current BAQ command: {BlockingActionQueue.Instance.CurrentCommand}");
                // Each queued action is rendered with ToString, and a null result is mapped to an
                // empty entry.
                var baqList = BlockingActionQueue.Instance.ActionList.ToConvertedList(c => c.ToString() ?? string.Empty);
                mergedAdditionalData.AppendLine($"BAQ list: {string.Join(",", baqList)}");
                mergedAdditionalData.AppendLine(Environment.NewLine);

                var blockingMethods = GetBlockingMethods();
                mergedAdditionalData.Append($"{blockingMethods}");
                mergedAdditionalData.AppendLine(Environment.NewLine);

                var threadingStatus = GetThreadingStatus();
                mergedAdditionalData.Append($"{threadingStatus}");

                // The warning is written before the feature-flag segment, so the local log never
                // holds the screenshot or log-upload status; only the event-stream payload does.
                Evtero.Dev.Log.Warning($"Potential ANR - {mergedAdditionalData}");

                mergedAdditionalData.AppendLine(Environment.NewLine);
                mergedAdditionalData.AppendLine($"Additional data segment enabled: {AdditionalDataFeatureEnabled}");

                if (AdditionalDataFeatureEnabled)
                {
                    var additionalData = await LoadAdditionalDataAsync();
                    mergedAdditionalData.AppendLine(additionalData);
                }

                // The stage name and current command are read again here, so they may differ from
                // the report text if state changed during the await above.
                string? mergedData = mergedAdditionalData.ToString();
                var stageName = _stageManager.TopStage?.GetType().Name ?? "-";
                var command = BlockingActionQueue.Instance.CurrentCommand;
                var navigationStack = _navigationStackService.TopViewName;
                // If the event stream is null, the event is dropped without an error.
                _eventStream?.Write(EsEvents.InputTimeout(mergedData, stageName, command, navigationStack));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception while collecting data", ex);
            }
        }

        private string GetThreadingStatus()
        {
            return ThreadingManager.GetCurrentState().ToString();
        }

        /// <summary>
        /// Combines the three tagged-lock registries into one line. For example, one semaphore A
        /// and simple locks B and C produce "Blocking methods (3) : Semaphores: A Simple locks: B|
        /// C".
        /// </summary>
        private string GetBlockingMethods()
        {
            var locksInfo = "";
            var locksCount = TaggedSemaphoreLock.CurrentLocksInfo.Count +
                         TaggedLockWithCancellation.CurrentLocksInfo.Count +
                         TaggedLock.CurrentLocksInfo.Count;
            if (TaggedSemaphoreLock.CurrentLocksInfo.Count > 0)
            {
                var semaphores = string.Join("| ", TaggedSemaphoreLock.CurrentLocksInfo);
                locksInfo += $"Semaphores: {semaphores} ";
            }

            if (TaggedLockWithCancellation.CurrentLocksInfo.Count > 0)
            {
                var locks = string.Join("| ", TaggedLockWithCancellation.CurrentLocksInfo);
                locksInfo += $"Locks: {locks}";
            }

            if (TaggedLock.CurrentLocksInfo.Count > 0)
            {
                var simpleLocks = string.Join("| ", TaggedLock.CurrentLocksInfo);
                locksInfo += $"Simple locks: {simpleLocks}";
            }
            
            // With no held locks the result is "Blocking methods (0) : -".
            return $"Blocking methods ({locksCount}) : {(locksInfo != "" ? locksInfo : "-")}";
        }

        private async Task<string> LoadAdditionalDataAsync()
        {
            var sb = new StringBuilder();
            try
            {
                // The 10-second limit is passed only to the screenshot build; SendLogsAsync gets
                // no token.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                var screenshot = await CreateScreenshotAsync(cts.Token);
                sb.AppendLine($"{screenshot}");

                var sendLogsStatus = await SendLogsAsync();
                sb.AppendLine($"{sendLogsStatus}");
            }
            catch (Exception)
            {
                // A failure appends this line after any lines already written, so a successful
                // screenshot line is kept if only the log upload fails.
                sb.AppendLine($"Error during additional data.");
            }

            return sb.ToString();
        }

        private async Task<string> CreateScreenshotAsync(CancellationToken token)
        {
            var logMessage = string.Empty;
            try
            {
                var screenshot = await _screenshotBuilder.Build(token);
                _logger.Info($"Screenshot created: {Environment.NewLine} {screenshot} {Environment.NewLine}");
                // Flushing here writes the screenshot entry out before the logs are sent in the
                // next step.
                LogManager.Default.Flush();
                logMessage = "Screenshot created.";
            }
            catch (OperationCanceledException)
            {
                logMessage = "Screenshot: Couldn't build the screenshot in proper time.";
            }

            _logger.Info(logMessage);
            return logMessage;
        }

        private async Task<string> SendLogsAsync()
        {
            const string defaultStatus = "0";
            (bool isSuccess, string id) = await _logSenderController.SendLogsAsync();
            // A null id is reported as "0".
            var senderId = id ?? defaultStatus;
            var logMessage = $"SendLogs status: {isSuccess} with id {senderId}";
            return logMessage;
        }
    }
}
