/*
 * Each test starts the app against StandInServers, waits until the event streaming has its config
 * from the server, makes something happen in the app, then polls the event server for what it
 * received. Sent filters the server's received events by event_type. A video_fail event written
 * after the trigger goes out with anything queued before it, so waiting for it also waits for
 * those.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.OS;
using Stream = Android.Media.Stream;
using Autofac;
using EventStreaming;
using Newtonsoft.Json.Linq;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using StandIns;

namespace App.Tests
{
    public class EventStreamTests
    {
        [Fact]
        public async Task The_started_apps_event_stream_sends_its_events_to_the_event_streaming_server_in_its_dispatch_period()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {

                // Once the stream has its config from the server (events written before wait for the next one).
                for (var i = 0; i < 100 && container.Resolve<IEventStreaming>().Config == null; i++)
                    await Task.Delay(100);
                container.Resolve<IEventStream>().Write(EsEvents.VideoFail("intro.mp4", "no decoder"));

                // Up to 100 polls at 100 ms, about ten seconds, to cover the stream's dispatch
                // period.
                for (var i = 0; i < 100 && !Sent(servers, "video_fail").Any(); i++)
                    await Task.Delay(100);
                // Exactly one video_fail shows the event was sent once and not repeated in a later
                // batch.
                var sent = Assert.Single(Sent(servers, "video_fail"));
                Assert.Equal("intro.mp4", (string)sent["url"]);
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task AppsFlyers_install_tracking_started_by_the_app_reports_its_failed_conversion_data_as_an_affiliate_error()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                // An event written before the stream has its config goes with the next one written after it.
                for (var i = 0; i < 100 && container.Resolve<IEventStreaming>().Config == null; i++)
                    await Task.Delay(100);
                // This write carries out the affiliate error queued during start, before the
                // config arrived.
                container.Resolve<IEventStream>().Write(EsEvents.VideoFail("intro.mp4", "no decoder"));
                // 150 polls, about fifteen seconds, give this case more time than the other waits.
                for (var i = 0; i < 150 && !Sent(servers, "application_error").Any(); i++)
                    await Task.Delay(100);
                var error = Assert.Single(Sent(servers, "application_error"));
                // The type and text identify the conversion-data failure as an affiliate error.
                Assert.Equal("Affiliate", (string)error["type"]);
                Assert.Equal("Error on ConversionDataFail", (string)error["error"]);
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task The_devices_first_low_memory_signal_reaches_the_event_streaming_server_and_no_later_one()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                for (var i = 0; i < 100 && container.Resolve<IEventStreaming>().Config == null; i++)
                    await Task.Delay(100);
                // As the system tells the running activity, on the main thread: a trim level that is no low memory, then two that are.
                var told = new TaskCompletionSource();
                // Posting to the main looper runs the callbacks on the thread the system would
                // use; told completes after all three, so the test knows they have run.
                new Handler(Looper.MainLooper).Post(() =>
                {
                    // UiHidden is no low-memory level, so only RunningCritical and OnLowMemory are
                    // low-memory signals, and only the first of them should be sent.
                    activity.OnTrimMemory(TrimMemory.UiHidden);
                    activity.OnTrimMemory(TrimMemory.RunningCritical);
                    activity.OnLowMemory();
                    told.SetResult();
                });
                // The ten-second limit makes a stalled main thread fail the test rather than hang
                // it.
                await told.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // Waiting for this marker event gives the stream time to send the low_memory
                // events before they are counted.
                container.Resolve<IEventStream>().Write(EsEvents.VideoFail("intro.mp4", "no decoder"));

                for (var i = 0; i < 100 && !Sent(servers, "video_fail").Any(); i++)
                    await Task.Delay(100);
                // A single event with state RunningCritical shows that the later OnLowMemory sent
                // nothing more.
                Assert.Equal("RunningCritical", (string)Assert.Single(Sent(servers, "low_memory"))["state"]);
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task A_change_of_the_devices_media_volume_reaches_the_event_streaming_server_unless_the_game_is_paused()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                for (var i = 0; i < 100 && container.Resolve<IEventStreaming>().Config == null; i++)
                    await Task.Delay(100);
                var audio = (AudioManager)activity.GetSystemService(Context.AudioService);
                var volume = audio.GetStreamVolume(Stream.Music);
                var game = container.Resolve<Evtero.Game>();

                // The activity paused (as the system pauses it, on the main thread): its game pauses, and a change then is not told.
                var paused = new TaskCompletionSource();
                game.Paused += () => paused.TrySetResult();
                // OnPause is not public, so it is invoked by reflection, posted to the main thread
                // like a real pause; the game's Paused event shows it took effect.
                new Handler(Looper.MainLooper).Post(() => typeof(BrivaRix.Android.MainActivity).GetMethod("OnPause", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, null));
                await paused.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // Steps the volume by one, wrapping to 0 past the maximum; with a maximum of 15
                // and volume 15, (15 + 1) % 16 is 0. This change happens while paused and must not
                // be reported.
                audio.SetStreamVolume(Stream.Music, volume = (volume + 1) % (audio.GetStreamMaxVolume(Stream.Music) + 1), 0);
                var resumed = new TaskCompletionSource();
                game.Resumed += () => resumed.TrySetResult();
                new Handler(Looper.MainLooper).Post(() => typeof(BrivaRix.Android.MainActivity).GetMethod("OnResume", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, null));
                await resumed.Task.WaitAsync(TimeSpan.FromSeconds(10));

                // This second change, made after resume, is the one the server should get,
                // carrying the new volume.
                audio.SetStreamVolume(Stream.Music, volume = (volume + 1) % (audio.GetStreamMaxVolume(Stream.Music) + 1), 0);

                for (var i = 0; i < 100 && !Sent(servers, "user_audio_volume_change").Any(); i++)
                    await Task.Delay(100);
                // Single also proves that the change made while paused was not sent.
                Assert.Equal(volume, (float)Assert.Single(Sent(servers, "user_audio_volume_change"))["volume"]);
            }
            finally
            {
                activity.Finish();
            }
        }

        private static IEnumerable<JObject> Sent(StandInServers servers, string eventType)
        {
            // ToList takes a copy at the time of the call, so the poll and the asserts see a fixed
            // list.
            return servers.EventStreaming.Events.Where(e => (string)e["event_type"] == eventType).ToList();
        }
    }
}
