/*
 * Exercises the app's monitoring on a running device: strict mode violations, main-thread stalls
 * that one lifecycle session stores and the next session's OnCreate reports, crash reports sent to
 * a Sentry server, and the FPS console lines that a new intent turns on. Events written from other
 * threads land in a RecordingEventStream, and the tests wait on it with timeouts rather than
 * reading it at once. The stall tests follow a fixed order: drive the lifecycle, post a sleep and
 * then a signal to the main looper, wait for the signal, destroy the session, then create a fresh
 * one to collect the report.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Autofac;
using EventStreaming;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.FeatureChecker;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Sentry;
using StandIns;
using ZALVETIA.Android.Common;
using ZALVETIA.Android.Common.ANRs;
using ZALVETIA.Common.Analytics.ANRs.Settings;
using ZALVETIA.Common.Bootstrapper;

namespace App.Tests
{
    public class MonitoringTests
    {
        /// <summary>
        /// Adds each written event to a BlockingCollection, so a test can block with TryTake and a
        /// timeout until another thread writes.
        /// </summary>
        private sealed class RecordingEventStream : IEventStream
        {
            public readonly BlockingCollection<ESEventBase> Events = new BlockingCollection<ESEventBase>();

            public void Write(ESEventBase e) => Events.Add(e);
        }

        /// <summary>
        /// Lobby checker that reports V2 as disabled, handed to every AnrMonitoringLifecycle built
        /// here.
        /// </summary>
        private sealed class FirstLobby : ILobbyV2Checker
        {
            public bool IsLobbyV2Enabled() => false;
        }

        [Fact]
        public void StrictModeHearsTheMainThreadStallAndWritesItToTheEventStream()
        {
            var eventStream = new RecordingEventStream();
            // Points the listener at the recording stream before the strict mode setup posted
            // below runs on the main thread.
            StrictModeViolationListener.Initialize(eventStream);
            var mainThread = new Handler(Looper.MainLooper);

            // As the application does at its start, on the main thread, whose policy it sets.
            mainThread.Post(() => StrictModeInitializer.Initialize());
            // Sleeps 200 ms longer than StrictMode.SlowCallMilliseconds so the call counts as
            // slow. It is posted after the initializer, and the looper runs posts in order, so the
            // policy is already set when it runs.
            mainThread.Post(() => Thread.Sleep(StrictMode.SlowCallMilliseconds + 200));

            Assert.True(eventStream.Events.TryTake(out var written, TimeSpan.FromSeconds(10)));
            // Serializes the written event so its fields can be checked by their JSON property
            // names.
            var json = JObject.FromObject(written);
            Assert.Equal("monitoring_strict_mode", (string)json["event_type"]);
            Assert.Equal("thread", (string)json["type"]);
            Assert.Equal("CustomViolation", (string)json["violation_class"]);
        }

        [Fact]
        public void AnrMonitoringStoresAMainThreadStallAndTheNextSessionReportsIt()
        {
            // A 200 ms wait threshold, which the 1000 ms sleep below clearly exceeds.
            var settings = new AnrReportingSettings(new DynamicConfig(JObject.Parse("{anr: {time_to_wait_ms: 200}}"), "local"));
            var mainThread = new Handler(Looper.MainLooper);
            var session = new AnrMonitoringLifecycle(new RecordingEventStream(), settings, new EventAggregator(), new FirstLobby());
            // Brings the session to the resumed state, so the stall counts as an ANR rather than a
            // pause freeze.
            session.OnCreate();
            session.OnStart();
            session.OnResume();

            var stalled = new ManualResetEventSlim();
            mainThread.Post(() => Thread.Sleep(1000));
            // The main looper runs posts in order, so the signal is set only after the 1000 ms
            // sleep has finished.
            mainThread.Post(stalled.Set);
            Assert.True(stalled.Wait(TimeSpan.FromSeconds(10)));
            // Ends the first session, leaving the stored stall for the next session to report.
            session.OnDestroy();

            var eventStream = new RecordingEventStream();
            // A fresh session's OnCreate alone reports what the previous session stored.
            new AnrMonitoringLifecycle(eventStream, settings, new EventAggregator(), new FirstLobby()).OnCreate();
            var json = Reported(eventStream, "OnResume");
            Assert.Equal("monitoring_anr", (string)json["event_type"]);
            // The recorded stall lasted at least the configured 200 ms wait.
            Assert.True((double)json["not_responding_ms"] >= 200);
        }

        [Fact]
        public void A_main_thread_stall_while_the_activity_is_stopped_is_reported_as_a_freeze_during_pause_not_an_ANR()
        {
            var settings = new AnrReportingSettings(new DynamicConfig(JObject.Parse("{anr: {time_to_wait_ms: 200}}"), "local"));
            var session = new AnrMonitoringLifecycle(new RecordingEventStream(), settings, new EventAggregator(), new FirstLobby());
            session.OnCreate();
            session.OnStart();
            session.OnResume();
            // Pauses and stops the activity before the stall, so it is classed by the OnStop
            // state.
            session.OnPause();
            session.OnStop();

            var stalled = new ManualResetEventSlim();
            var mainThread = new Handler(Looper.MainLooper);
            mainThread.Post(() => Thread.Sleep(1000));
            mainThread.Post(stalled.Set);
            Assert.True(stalled.Wait(TimeSpan.FromSeconds(10)));
            session.OnDestroy();

            var eventStream = new RecordingEventStream();
            new AnrMonitoringLifecycle(eventStream, settings, new EventAggregator(), new FirstLobby()).OnCreate();
            Assert.Equal("monitoring_main_thread_freeze_during_pause", (string)Reported(eventStream, "OnStop")["event_type"]);
        }

        /// <summary>The stall reported in the activity's state given (the device's storage may hold others: an app started before).</summary>
        private static JObject Reported(RecordingEventStream eventStream, string activityState)
        {
            // Each take waits up to 10 seconds. Events in any other state are skipped, and the
            // method throws once the stream stays empty for the whole timeout.
            while (eventStream.Events.TryTake(out var written, TimeSpan.FromSeconds(10)))
            {
                var json = JObject.FromObject(written);
                if ((string)json["activity_state"] == activityState)
                    return json;
            }
            throw new Xunit.Sdk.XunitException("no stall reported in " + activityState);
        }

        [Fact]
        public async Task TheEditionsCrashReportsGoToSentryAtTheAddressTheLaunchGives()
        {
            // Port 0 lets the server choose a free port, and a new temporary directory keeps each
            // run's files separate.
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            await using var sentry = await SentryServer.StartAsync(0);
            var (activity, _) = await StartedApp.StartAsync(servers, sentry.Dsn);
            try
            {
                // The crash reports that the early bootstrapper set up before the game's start.
                var early = typeof(BrivaRix.Android.MainActivity).GetField("_earlyBootstrapper", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // SentryHandler is a non-public instance property of the early bootstrapper, so it
                // is read by reflection too.
                var handler = (ISentryHandler)typeof(EarlyBootstrapper).GetProperty("SentryHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(early);
                handler.CaptureException(new InvalidOperationException("a crash"));

                // Polls every 100 ms, up to 100 times (about 10 seconds), and stops as soon as any
                // event has arrived.
                for (var i = 0; i < 100 && sentry.Events.Count == 0; i++)
                    await Task.Delay(100);
                // Assert.Single also fails if more than one report reached the server.
                var report = Assert.Single(sentry.Events);
                Assert.Equal("a crash", (string)report.SelectToken("exception.values[0].value"));
                Assert.Equal("managed", (string)report.SelectToken("tags.crash"));
            }
            finally
            {
                // Runs even when an assertion throws, so the launched activity does not outlive
                // the test.
                activity.Finish();
            }
        }

        [Fact]
        public async Task A_new_intent_asking_for_performance_monitoring_turns_on_the_FPS_lines_on_the_devices_console()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var console = new StringWriter();
            // Keeps the original writer so the finally block can restore it.
            var output = Console.Out;
            // The synchronized wrapper serializes writes that may come from other threads into the
            // shared StringWriter.
            Console.SetOut(TextWriter.Synchronized(console));
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                // Off until asked for: no second's frames are written.
                await Task.Delay(2500);
                Assert.DoesNotContain("I/FPS: ", console.ToString());

                // As the system hands the running activity a new intent, on the main thread.
                var intent = new Android.Content.Intent();
                intent.PutExtra("enable-performance-monitoring", "FPS");
                var handed = new TaskCompletionSource();
                // OnNewIntent runs on the main thread, as the system would deliver it, and the
                // TaskCompletionSource completes once the call returns.
                new Handler(Looper.MainLooper).Post(() =>
                {
                    typeof(BrivaRix.Android.MainActivity).GetMethod("OnNewIntent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, new object[] { intent });
                    handed.SetResult();
                });
                // WaitAsync throws a TimeoutException if the posted call has not finished within
                // 10 seconds.
                await handed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // Polls every 100 ms, up to 50 times (about 5 seconds), for the first FPS line.
                for (var i = 0; i < 50 && !console.ToString().Contains("I/FPS: "); i++)
                    await Task.Delay(100);
                // The count must begin with a digit from 1 to 9, so a frame count of zero does not
                // match.
                Assert.Matches(@"I/FPS: [1-9]\d*", console.ToString());
            }
            finally
            {
                // Resets the stored FPS flag to false before the activity is finished and the
                // console is restored.
                container.Resolve<Slots.Common.DeviceInfo.IKeyValueStorage>().Put("FpsConsoleInstrumentationEnabled", false);
                activity.Finish();
                Console.SetOut(output);
            }
        }
    }
}
