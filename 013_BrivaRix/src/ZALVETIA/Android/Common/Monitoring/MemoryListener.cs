/*
 * Reacts to the main activity's low-memory and trim-memory callbacks by writing a LowMemory event
 * to the event stream and adding a fatal-level Sentry breadcrumb. Only the first qualifying
 * notification per instance is reported, through the _eventDispatched flag; later ones are only
 * logged. The constructor attaches the activity handlers, and they are detached when the activity
 * raises Destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Evtero.Ext;
using BrivaRix.Android;
using ZALVETIA.Common.Analytics.Telemetry.Core;
using Sentry;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Helpers;
using Slots.Common.Screen;
using Slots.Common.Utils;
using XLog;

namespace ZALVETIA.Android.Common.Monitoring
{
    public class MemoryListener
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(MemoryListener));
        private readonly IDispatcher _dispatcher;
        private readonly MainActivity _activity;
        private readonly IEnumerable<ITelemetryDataReader> _telemetryDataReaders;
        private readonly IEventStream _eventStream;
        private readonly TimeRateLimiter _timeRateLimiter = new(60);

        /// <summary>
        /// Set once and never reset, which limits the stream to one low-memory event per listener
        /// instance.
        /// </summary>
        private bool _eventDispatched;

        public MemoryListener(
            IDispatcher dispatcher,
            MainActivity activity,
            IEnumerable<ITelemetryDataReader> telemetryDataReaders,
            IEventStream eventStream)
        {
            _dispatcher = dispatcher;
            _activity = activity;
            _telemetryDataReaders = telemetryDataReaders;
            _eventStream = eventStream;

            _activity.Destroyed += OnAppDestroyed;
            _activity.LowMemory += OnLowMemory;
            _activity.MemoryNotification += OnMemoryNotification;
            Log.Info("MemoryListener: Initialized");
        }

        private void OnLowMemory()
        {
            Log.Warn("OnLowMemory notification received.");
            TryWriteEvent("LowMemory");
        }

        /// <summary>
        /// Only RunningLow and RunningCritical are reported; every other TrimMemory level, for
        /// example RunningModerate, returns without logging.
        /// </summary>
        private void OnMemoryNotification(TrimMemory level)
        {
            if (level != TrimMemory.RunningCritical && level != TrimMemory.RunningLow)
            {
                return;
            }

            var state = level == TrimMemory.RunningLow ? "RunningLow" : "RunningCritical";
            Log.Warn($"Memory notification received. Level: {state}");
            TryWriteEvent(state);
        }

        /// <summary>
        /// The first call, from either OnLowMemory or a trim notification, writes the event and
        /// sets _eventDispatched, so every later call returns immediately. If _eventStream is null,
        /// the write is skipped but the flag is still set and the breadcrumb is still added.
        /// </summary>
        private void TryWriteEvent(string state)
        {
            if (_eventDispatched)
            {
                return;
            }

            _eventStream?.Write(EsEvents.LowMemory(state));
            _eventDispatched = true;
            // The breadcrumb uses the memory category at Fatal level, so it accompanies any Sentry
            // event captured later.
            SentrySdk.AddBreadcrumb($"Low memory event: {state}", "memory", null, null, BreadcrumbLevel.Fatal);
        }

        private void LogMemoryHistory(bool forced)
        {
            if (!_timeRateLimiter.CanProceed() && !forced)
            {
                return;
            }
            
            _ = _dispatcher.ToGameThreadAsync(() =>
            {
                if (forced)
                {
                    GcManager.GcCollect();
                }
                Log.Warn($"Low memory detected. GC.Collect() was {(forced ? "called." : "not called.")}");

                Log.Info("Dumping the last 10 monitoring data...");

                Log.Info("Dumping all historical GC data...");
                _telemetryDataReaders.ForEach(reader =>
                {
                    var dataList = reader.GetHistoricalData().ToList();
                    var dataWithIndexes = dataList.Zip(Enumerable.Range(1, dataList.Count), (data, index) => $"{index}. {data}{Environment.NewLine}");
                    dataWithIndexes.ToList().ForEach(item => Log.Info(item));
                });
                    
                _timeRateLimiter.UpdateLastTriggerTime();

            }, nameof(LogMemoryHistory)).TrackError(nameof(LogMemoryHistory));
        }

        /// <summary>
        /// Detaches all three handlers, including this one, so the destroyed activity no longer
        /// calls back into the listener.
        /// </summary>
        private void OnAppDestroyed()
        {
            _activity.Destroyed -= OnAppDestroyed;
            _activity.LowMemory -= OnLowMemory;
            _activity.MemoryNotification -= OnMemoryNotification;
        }
    }
}
