/*
 * Tests MetronomeManager. Events published before a metronome is installed are kept and replayed
 * to it on Init, and afterwards each HTTP call is published as an event. Collector stores
 * everything it receives in a thread-safe queue so the test can inspect it. The test relies on
 * being the only one that calls Init, because the kept history is global.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Metronome.Abstractions;
using Telrania.Http.Metronome.Events;
using Telrania.Http.Request;

#pragma warning disable CS0618 // IMetronomeEvent is the contract Publish takes

namespace Http.Tests
{
    public class MetronomeTests
    {
        /// <summary>
        /// A numbered event, so the test can tell which of the pre-Init events were replayed.
        /// </summary>
        private class Marker : IMetronomeEvent
        {
            public int Number;
            public string SdkName => "tests";
            public string SdkVersion => "1";
        }

        private class Collector : IMetronome
        {
            public readonly ConcurrentQueue<IMetronomeEvent> Events = new ConcurrentQueue<IMetronomeEvent>();

            public void Publish(IMetronomeEvent e) => Events.Enqueue(e);
        }

        /// <summary>The only test that installs a metronome, so the history kept before it is this test's to see.</summary>
        [Fact]
        public async Task Events_kept_before_the_metronome_is_installed_are_replayed_and_every_call_is_published()
        {
            // Publishes 1001 events (0..1000) before Init. The asserts that follow expect the
            // oldest, 0, to be gone and the newest, 1000, to be last, so the history kept is
            // bounded and drops from the front.
            for (var i = 0; i <= 1000; i++)
            {
                MetronomeManager.Publish(new Marker { Number = i });
            }

            var collector = new Collector();
            MetronomeManager.Init(collector);

            // Checked right after Init returns, so the replay is expected to have reached the
            // collector by then.
            var replayed = collector.Events.OfType<Marker>().Select(m => m.Number).ToList();
            Assert.DoesNotContain(0, replayed);
            Assert.Equal(1000, replayed.Last());

            using var server = new TestServer(r => TestServer.Reply(404, ""));
            var service = ItemsApi.Build();
            // A 404 answer still counts as a completed call and is published as http_call with its
            // status.
            await service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url + "/ok"), CancellationToken.None);
            var refused = TestServer.ClosedPortUrl();
            await Assert.ThrowsAnyAsync<Exception>(() => service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, refused), CancellationToken.None));

            // Filtered by url because the collector also holds the replayed markers and may hold
            // other calls.
            var call = Assert.Single(collector.Events.OfType<HttpCallV2>(), e => e.url == server.Url + "/ok");
            Assert.Equal(("http_call", 404), (call.event_type, call.status_code));
            var failed = Assert.Single(collector.Events.OfType<HttpCallFailedV2>(), e => e.url == refused);
            Assert.Equal("http_call_failed", failed.event_type);
        }
    }
}
