/*
 * Checks two HTTP caching handlers against a local TestServer. The server counts requests in _hits
 * and writes the count into the body, so a body of "body N" names the request that produced it.
 * CacheDelegatingHandler is checked for expiry and for not storing failed answers, and
 * CachingHandler for concurrent requests and forced reloads. Each test instance has a fresh cache
 * directory, which Dispose deletes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache;
using Microsoft.AspNetCore.Http;

namespace Core.Tests
{
    public class CacheTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "core-cache-" + Guid.NewGuid().ToString("N"));
        private int _hits;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private Task<TestServer> Server(int status = 200) => TestServer.Start(async c =>
        {
            // Interlocked, because requests can arrive at the same time, as in the WhenAll test.
            var hit = Interlocked.Increment(ref _hits);
            c.Response.StatusCode = status;
            await c.Response.WriteAsync("body " + hit);
        });

        [Fact]
        public async Task AResponseIsServedFromTheCacheUntilItExpires()
        {
            await using var server = await Server();
            // Entries live one second: the second call is served from the cache. After a 1.2 s
            // wait the entry is stale, so the server is hit again for body 2, which is then cached
            // in turn.
            var client = new HttpClient(new CacheDelegatingHandler(new CacheManagerV2(_dir), TimeSpan.FromSeconds(1))
            {
                InnerHandler = new HttpClientHandler()
            });

            Assert.Equal("body 1", await client.GetStringAsync(server.Url + "/a"));
            Assert.Equal("body 1", await client.GetStringAsync(server.Url + "/a"));
            Assert.Equal(1, _hits);

            await Task.Delay(1200);
            Assert.Equal("body 2", await client.GetStringAsync(server.Url + "/a"));
            Assert.Equal("body 2", await client.GetStringAsync(server.Url + "/a"));
        }

        [Fact]
        public async Task AFailedDownloadIsNotCached()
        {
            await using var server = await Server(500);
            var client = new HttpClient(new CacheDelegatingHandler(new CacheManagerV2(_dir), TimeSpan.FromMinutes(1))
            {
                InnerHandler = new HttpClientHandler()
            });

            // GetStringAsync throws on the 500. Both calls reach the server, so nothing was stored
            // from the first.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync(server.Url + "/b"));
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync(server.Url + "/b"));
            Assert.Equal(2, _hits);
        }

        [Fact]
        public async Task TheCachingHandlerStoresOnceAndServesTheStoredBody()
        {
            await using var server = await Server();
            var client = new HttpClient(new CachingHandler(new CacheManager(_dir))
            {
                InnerHandler = new HttpClientHandler()
            });

            // Two simultaneous requests still cause one server hit; both get body 1, and so does
            // the later call.
            var answers = await Task.WhenAll(client.GetStringAsync(server.Url + "/c"), client.GetStringAsync(server.Url + "/c"));
            var later = await client.GetStringAsync(server.Url + "/c");

            Assert.Equal(new[] { "body 1", "body 1" }, answers);
            Assert.Equal("body 1", later);
            Assert.Equal(1, _hits);
        }

        [Fact]
        public async Task ForceReloadBypassesTheStoredBody()
        {
            await using var server = await Server();
            var manager = new CacheManager(_dir);
            var cached = new HttpClient(new CachingHandler(manager) { InnerHandler = new HttpClientHandler() });
            // Both clients share one manager, so what one stores the other reads.
            var reloading = new HttpClient(new CachingHandler(manager, forceReload: true) { InnerHandler = new HttpClientHandler() });

            await cached.GetStringAsync(server.Url + "/d");
            // The reload goes to the server for body 2 and replaces the stored entry, so the
            // cached client then gets body 2 too.
            Assert.Equal("body 2", await reloading.GetStringAsync(server.Url + "/d"));
            Assert.Equal("body 2", await cached.GetStringAsync(server.Url + "/d"));
        }
    }
}
