/*
 * Drives CampaignMetrics with in-memory fakes. Analytics queues every bundled event, Storage keeps
 * values in a dictionary, and Game answers fixed user, session, device and clock values. The
 * single test seeds an installation time and a last reported retention day, then waits for the
 * retention report started by construction to update storage. It then logs a level-up and checks
 * both events and their parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CampaignMetrics.Models;
using CampaignMetrics.Providers;
using SecureStorage;
using Telrania.Firebase.Analytics;

namespace Core.Tests
{
    public class CampaignMetricsTests
    {
        private class Analytics : IFirebaseAnalyticsClient
        {
            /// <summary>
            /// Only this LogEvent overload records anything; the report logs while the test polls,
            /// hence a concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<(string Name, EventParameterBundle Bundle)> Events = new ConcurrentQueue<(string, EventParameterBundle)>();
            public void LogEvent(string name, EventParameterBundle bundle) => Events.Enqueue((name, bundle));
            public void SetUserId(string userId) { }
            public void SetUserProperty(string name, string property) { }
            public void SetAnalyticsCollectionEnabled(bool isEnabled) { }
            public void SetSessionTimeoutDuration(TimeSpan sessionDuration) { }
            public void LogEvent(string name) { }
            public void LogEvent(string name, string parameterName, int parameterValue) { }
            public void LogEvent(string name, string parameterName, long parameterValue) { }
            public void LogEvent(string name, string parameterName, float parameterValue) { }
            public void LogEvent(string name, string parameterName, double parameterValue) { }
            public void LogEvent(string name, string parameterName, string parameterValue) { }
        }

        private class Storage : ISecureStorage
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public string Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
            public void Set(string key, string value) => Values[key] = value;
            public void Remove(string key) => Values.Remove(key);
            public void Clear() => Values.Clear();
        }

        private class Game : IGameInfoProvider, IDeviceInfoProvider
        {
            /// <summary>
            /// A fixed clock, so the level-up timestamp can be compared exactly.
            /// </summary>
            public DateTime Now = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);
            public string GetUserId() => "user-7";
            public string GetSessionId() => "session-1";
            public string GetGameClientVersion() => "1.2.3";
            public Task<DateTime> GetCurrentTimeAsync() => Task.FromResult(Now);
            public string GetName() => "phone";
            public string GetOsName() => "android";
            public string GetOsVersion() => "14";
        }

        /// <summary>
        /// The retention report runs once a process, so this is the only test that creates the
        /// metrics.
        /// </summary>
        [Fact]
        public async Task RetentionDaysAndLevelUpsAreRecorded()
        {
            var analytics = new Analytics();
            var storage = new Storage();
            var game = new Game();
            // Stored as tick text, two days less three hours before the clock's time. With day 2
            // stored as last reported, the report is expected to log day 3 and store 3.
            storage.Set("campaign_metrics_installation_date", game.Now.AddDays(-2).AddHours(3).Ticks.ToString());
            storage.Set("campaign_metrics_last_retention_day", "2");

            var metrics = new CampaignMetrics.CampaignMetrics(analytics, storage, game, game);
            // Polls every 20 ms, up to 250 times or about 5 seconds, until the stored day moves
            // off 2.
            for (var i = 0; i < 250 && storage.Get("campaign_metrics_last_retention_day") == "2"; i++)
            {
                await Task.Delay(20);
            }

            await metrics.LogLevelUpAsync(new LevelUp { Level = 12 });
            // A boolean parameter value is refused with ArgumentException, and no event reaches
            // the queue for it.
            await Assert.ThrowsAsync<ArgumentException>(() =>
                metrics.LogCustomEventAsync("custom", new Dictionary<string, object> { { "flag", true } }));

            var events = analytics.Events.ToArray();
            Assert.Equal(new[] { "retention_day", "level_up" }, events.Select(e => e.Name));
            Assert.Equal(3, events[0].Bundle.Parameters["value"]);
            Assert.Equal("3", storage.Get("campaign_metrics_last_retention_day"));
            Assert.Equal(12, events[1].Bundle.Parameters["level"]);
            Assert.Equal("user-7", events[1].Bundle.Parameters["user_id"]);
            // The timestamp is the game clock's time in Unix seconds.
            Assert.Equal(new DateTimeOffset(game.Now).ToUnixTimeSeconds(), events[1].Bundle.Parameters["timestamp"]);
        }
    }
}
