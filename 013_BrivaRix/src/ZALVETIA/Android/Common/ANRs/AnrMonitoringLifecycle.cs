/*
 * Passes each main-activity lifecycle callback to a state tracker, and starts and stops the ANR
 * handler's monitoring at create and destroy. The _monitoring flag stops a repeated OnCreate from
 * starting monitoring twice. It also stops an OnDestroy from stopping monitoring that is not
 * running.
 */
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.FeatureChecker;
using ZALVETIA.Common.Analytics.ANRs.Settings;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// ANR monitoring over the main activity's life: the activity's lifecycle states are tracked
    /// for the reports; monitoring starts at its create (reporting what former sessions stored)
    /// and stops at its destroy.
    /// </summary>
    public class AnrMonitoringLifecycle
    {
        /// <summary>
        /// This one tracker is handed to the handler, so the handler's reports read the same
        /// lifecycle history that these callbacks write.
        /// </summary>
        private readonly AndroidMainActivityStateTracker _stateTracker = new AndroidMainActivityStateTracker();
        private readonly AndroidAnrHandler _anrHandler;
        private bool _monitoring;

        public AnrMonitoringLifecycle(IEventStream eventStream, IAnrReportingSettings settings,
            IEventAggregator eventAggregator, ILobbyV2Checker lobbyV2Checker)
        {
            _anrHandler = new AndroidAnrHandler(eventStream, settings, eventAggregator, _stateTracker, lobbyV2Checker);
        }

        public void OnCreate()
        {
            // The create state is tracked before monitoring starts, so it is already in the
            // history that any freeze report reads.
            _stateTracker.Track(ActivityState.OnCreate);
            if (!_monitoring)
            {
                _monitoring = true;
                _anrHandler.StartMonitoring();
            }
        }

        public void OnStart() => _stateTracker.Track(ActivityState.OnStart);

        public void OnResume() => _stateTracker.Track(ActivityState.OnResume);

        public void OnPause() => _stateTracker.Track(ActivityState.OnPause);

        public void OnStop() => _stateTracker.Track(ActivityState.OnStop);

        public void OnDestroy()
        {
            // The destroy state is recorded even when monitoring was never started.
            _stateTracker.Track(ActivityState.OnDestroy);
            if (_monitoring)
            {
                _monitoring = false;
                _anrHandler.StopMonitoring();
            }
        }
    }
}
