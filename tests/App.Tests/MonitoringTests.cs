using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.OS;
using EventStreaming;
using Newtonsoft.Json.Linq;
using Slots.Common.Analytics.EventStreaming;
using ZALVETIA.Android.Common;

namespace App.Tests
{
    public class MonitoringTests
    {
        private sealed class RecordingEventStream : IEventStream
        {
            public readonly BlockingCollection<ESEventBase> Events = new BlockingCollection<ESEventBase>();

            public void Write(ESEventBase e) => Events.Add(e);
        }

        [Fact]
        public void StrictModeHearsTheMainThreadStallAndWritesItToTheEventStream()
        {
            var eventStream = new RecordingEventStream();
            StrictModeViolationListener.Initialize(eventStream);
            var mainThread = new Handler(Looper.MainLooper);

            // As the application does at its start, on the main thread, whose policy it sets.
            mainThread.Post(() => StrictModeInitializer.Initialize());
            mainThread.Post(() => Thread.Sleep(StrictMode.SlowCallMilliseconds + 200));

            Assert.True(eventStream.Events.TryTake(out var written, TimeSpan.FromSeconds(10)));
            var json = JObject.FromObject(written);
            Assert.Equal("monitoring_strict_mode", (string)json["event_type"]);
            Assert.Equal("thread", (string)json["type"]);
            Assert.Equal("CustomViolation", (string)json["violation_class"]);
        }
    }
}
