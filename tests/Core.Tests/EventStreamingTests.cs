/*
 * Tests an event pipeline that merges each event with its configured parameters, groups events
 * into batches and hands each batch to a sender. Every test builds an EventStreamingService over
 * an EventDispatcher made of a sender, a formatter and an optional storage stream, then calls
 * Configure and SendEvent. Two tests post to a local TestServer over HTTP and poll until a batch
 * arrives. The rest use RecordingSender, which keeps the events in a list and completes at once,
 * so they can assert straight after SendEvent without waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EventStreaming;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Core.Tests
{
    public class EventStreamingTests
    {
        /// <summary>
        /// Test event of type "spin". Its public bet field is expected to reach the batch as a
        /// "bet" entry.
        /// </summary>
        private class SpinEvent : ESEventBase
        {
            public string bet;

            public SpinEvent(string bet) : base("spin")
            {
                this.bet = bet;
            }
        }

        /// <summary>
        /// The base block gives group "game", sub group "slots", percent 100, the target uri and
        /// two params, with user_id left null for SetVariable to fill. The single events entry maps
        /// "spin" to an empty string and adds screen "lobby". Other tests edit this text with
        /// string Replace, so the exact spacing of "percent": 100 and "platform": "android" must
        /// stay as written.
        /// </summary>
        private static string Config(string url) => @"{ ""esconfig"": {
            ""base"": { ""event"": { ""eventGroup"": ""game"", ""eventSubGroup"": ""slots"", ""percent"": 100, ""uri"": """ + url + @""",
                                 ""params"": { ""user_id"": null, ""platform"": ""android"" } } },
            ""events"": [ { ""types"": { ""spin"": """" }, ""params"": { ""screen"": ""lobby"" } } ] } }";

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about five seconds). It returns the last reading
        /// whether or not done became true, so a timeout shows up as a failed assertion in the
        /// caller.
        /// </summary>
        private static async Task<T> Eventually<T>(Func<T> read, Func<T, bool> done)
        {
            for (var i = 0; i < 100 && !done(read()); i++)
            {
                await Task.Delay(50);
            }

            return read();
        }

        [Fact]
        public async Task EventsAreFormattedBatchedAndSentOnTheTimer()
        {
            // The handler runs on server threads, so the received batches go into a concurrent
            // queue.
            var batches = new ConcurrentQueue<List<Dictionary<string, string>>>();
            await using var server = await TestServer.Start(async c =>
            {
                var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                batches.Enqueue(JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(body));
            });
            var service = new EventStreamingService(new EventDispatcher(new HttpEventSender(() => new HttpClient()), new EventModelFormatter(), null));
            service.Configure(new EventConfigParser().Parse(Config(server.Url + "/events")));
            service.SetVariable("user_id", "42");

            // Both events are sent before any period is set. Nothing can be sent until the timer
            // starts, so both are expected in one batch of two.
            service.SendEvent(new SpinEvent("100"));
            service.SendEvent(new SpinEvent("200"));
            service.DispatchPeriod = TimeSpan.FromMilliseconds(100);

            await Eventually(() => batches.Count, n => n > 0);
            Assert.True(batches.TryDequeue(out var batch));
            Assert.Equal(2, batch.Count);
            var first = batch[0];
            Assert.Equal("spin", first["event_type"]);
            Assert.Equal("100", first["bet"]);
            // user_id comes from SetVariable replacing the null base param. platform comes from
            // the base params and screen from the event's own params.
            Assert.Equal("42", first["user_id"]);
            Assert.Equal("android", first["platform"]);
            Assert.Equal("lobby", first["screen"]);
            Assert.Equal("game", first["event_group"]);
            Assert.Equal("slots", first["event_sub_group"]);
            // The config's percent must not be copied into the formatted event.
            Assert.False(first.ContainsKey("Percent"));
            Assert.Equal("200", batch[1]["bet"]);
            // The period goes back to zero before the await using disposes the server.
            service.DispatchPeriod = TimeSpan.Zero;
        }

        [Fact]
        public async Task AFailedBatchIsSentAgainOnTheNextTick()
        {
            var attempts = 0;
            var delivered = new ConcurrentQueue<string>();
            await using var server = await TestServer.Start(async c =>
            {
                var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                // Interlocked keeps the attempt count exact across server threads. Only the first
                // attempt gets a 500; later bodies are recorded.
                if (Interlocked.Increment(ref attempts) == 1)
                {
                    c.Response.StatusCode = 500;
                    return;
                }

                delivered.Enqueue(body);
            });
            var service = new EventStreamingService(new EventDispatcher(new HttpEventSender(() => new HttpClient()), new EventModelFormatter(), null));
            service.Configure(new EventConfigParser().Parse(Config(server.Url + "/events")));
            // With a dispatch size of 1, a single SendEvent triggers a send with no timer running,
            // which is why the first attempt can be awaited before the period is set.
            service.DispatchSize = 1;

            service.SendEvent(new SpinEvent("300"));
            await Eventually(() => attempts, n => n > 0);
            // The timer starts only after the failure, so the later delivery must come from a tick
            // resending the failed batch.
            service.DispatchPeriod = TimeSpan.FromMilliseconds(100);

            await Eventually(() => delivered.Count, n => n > 0);
            // Assert.Single also checks that the event was delivered once and not duplicated.
            Assert.Contains("\"bet\":\"300\"", Assert.Single(delivered));
            service.DispatchPeriod = TimeSpan.Zero;
        }

        [Fact]
        public void EventsBeforeTheConfigAreHeldAndUnknownEventsDropped()
        {
            var sent = new List<EventModel>();
            var sender = new RecordingSender(sent);
            var service = new EventStreamingService(new EventDispatcher(sender, new EventModelFormatter(), null));

            // Sent before Configure, so this event has to be held rather than sent or dropped.
            service.SendEvent(new SpinEvent("1"));
            service.Configure(new EventConfigParser().Parse(Config("http://127.0.0.1:1/events")));
            service.DispatchSize = 1;
            // "unknown" is not in the config. The empty list right after shows that neither this
            // event nor the held spin event went out at this point.
            service.SendEvent(new UnknownEvent());
            Assert.Empty(sent);
            service.SendEvent(new SpinEvent("2"));

            // The held event comes out first, in the same send as the next known event.
            Assert.Equal(new[] { "1", "2" }, sent.ConvertAll(m => m.Data["bet"]));
        }

        [Fact]
        public void StoredEventsDispatchedBeforeTheConfigAreKeptAndSentOnceConfigured()
        {
            var sent = new List<EventModel>();
            var storage = new MemoryStream();
            // The writer is flushed and never disposed, because disposing it would close the
            // storage stream. The position is rewound so the dispatcher reads the stored batches
            // from the start.
            var writer = new StreamWriter(storage);
            // Two stored batches. The first holds an event of type "gone", which the config does
            // not define, next to a known spin event.
            writer.Write(@"[ [ { ""Data"": { ""event_type"": ""gone"", ""bet"": ""0"" } }, { ""Data"": { ""event_type"": ""spin"", ""bet"": ""1"" } } ],
                             [ { ""Data"": { ""event_type"": ""spin"", ""bet"": ""2"" } } ] ]");
            writer.Flush();
            storage.Position = 0;
            var service = new EventStreamingService(new EventDispatcher(new RecordingSender(sent), new EventModelFormatter(), storage));

            service.DispatchSize = 1;
            service.Configure(new EventConfigParser().Parse(Config("http://127.0.0.1:1/events")));
            service.SendEvent(new SpinEvent("3"));

            // The "gone" event is expected to be discarded, while stored spin events go out in
            // order ahead of the new one.
            Assert.Equal(new[] { "1", "2", "3" }, sent.ConvertAll(m => m.Data["bet"]));
        }

        [Fact]
        public void APercentLetsThroughThatManySeedsOutOfAHundred()
        {
            var sent = new List<EventModel>();
            var service = new EventStreamingService(new EventDispatcher(new RecordingSender(sent), new EventModelFormatter(), null));
            service.Configure(new EventConfigParser().Parse(Config("http://127.0.0.1:1/events").Replace(@"""percent"": 100", @"""percent"": 20")));
            service.DispatchSize = 1;

            // Seeds 20 and 119 sit either side of the 20 percent cut: 20 is expected to be held
            // back and 119 let through.
            service.Seed = 20;
            service.SendEvent(new SpinEvent("1"));
            service.Seed = 119;
            service.SendEvent(new SpinEvent("2"));

            Assert.Equal(new[] { "2" }, sent.ConvertAll(m => m.Data["bet"]));
        }

        [Fact]
        public void AnEventsOwnParamWinsOverTheBaseParamOfTheSameName()
        {
            var sent = new List<EventModel>();
            var service = new EventStreamingService(new EventDispatcher(new RecordingSender(sent), new EventModelFormatter(), null));
            // Adds a base param named screen ("base") next to platform, so that base and event
            // both define screen.
            service.Configure(new EventConfigParser().Parse(Config("http://127.0.0.1:1/events").Replace(@"""platform"": ""android""", @"""platform"": ""android"", ""screen"": ""base""")));
            service.DispatchSize = 1;

            service.SendEvent(new SpinEvent("1"));

            Assert.Equal("lobby", Assert.Single(sent).Data["screen"]);
        }

        private class UnknownEvent : ESEventBase
        {
            public UnknownEvent() : base("unknown") { }
        }

        /// <summary>
        /// Keeps every event from each call and ignores the url. Because the task is already
        /// complete, a send finishes inside SendEvent.
        /// </summary>
        private class RecordingSender : IEventSender
        {
            private readonly List<EventModel> _sent;
            public RecordingSender(List<EventModel> sent) { _sent = sent; }

            public Task SendEvents(string url, IEnumerable<EventModel> events)
            {
                _sent.AddRange(events);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void TheConfigParserGivesEachTypeTheBaseSettingsAndRejectsDuplicates()
        {
            var config = new EventConfigParser().Parse(@"{ ""esconfig"": {
                ""base"": { ""event"": { ""eventGroup"": ""g"", ""uri"": ""http://x/e"" } },
                ""events"": [ { ""types"": { ""a"": ""alpha"", ""b"": """" }, ""eventGroup"": ""own"", ""range"": { ""min"": 1, ""max"": 5 } } ] } }");

            // A type mapped to a name takes that name as EventType. A type mapped to an empty
            // string takes its own key.
            Assert.Equal("alpha", config.Events["a"].EventType);
            Assert.Equal("b", config.Events["b"].EventType);
            // An entry's own eventGroup replaces the base group, while the uri still comes from
            // the base.
            Assert.Equal("own", config.Events["a"].Group);
            Assert.Equal("http://x/e", config.Events["b"].Url);
            // No percent is given anywhere, so 20 is the default the parser is expected to apply.
            Assert.Equal(20, config.Events["a"].Percent);
            Assert.Equal(5, config.Events["a"].UserIdRange.max);
            // JSON without an "esconfig" root gives null rather than an exception.
            Assert.Null(new EventConfigParser().Parse(@"{ ""other"": 1 }"));
            // The same type key in two entries must raise ArgumentException.
            Assert.Throws<ArgumentException>(() => new EventConfigParser().Parse(
                @"{ ""esconfig"": { ""events"": [ { ""types"": { ""a"": """" } }, { ""types"": { ""a"": """" } } ] } }"));
        }
    }
}
