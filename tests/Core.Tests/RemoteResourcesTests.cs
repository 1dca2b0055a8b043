/*
 * Tests the remote resource download queue against a local server that lists six bundles and
 * serves their archives. Some archives are good, one is missing, one is not a valid archive and
 * one fails only on its first request. Each test builds a provider, storage, a state file, a
 * downloader and a queue over a temporary folder. It then waits for the Downloaded,
 * DownloadPostponed and DownloadFailed events collected in _events. The server also counts hits
 * per path, so tests can check how often a file was fetched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using RemoteResources;

namespace Core.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls InitializeAsync before it and
    /// DisposeAsync after it, so each test gets its own folder, server and counters.
    /// </summary>
    public class RemoteResourcesTests : IAsyncLifetime
    {
        private class Provider : RemoteResourceProvider<int, RemoteResource<int>>
        {
            private readonly string _url;

            /// <summary>
            /// Expects the bundle list as JSON mapping each id to a list of resources.
            /// </summary>
            public Provider(string url) : base(() => new HttpClient(),
                json => JsonConvert.DeserializeObject<Dictionary<int, List<RemoteResource<int>>>>(json))
            {
                _url = url;
            }

            public override string RemoteResourcesUrl => _url;
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N"));
        private readonly ConcurrentDictionary<string, int> _hits = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentQueue<string> _events = new ConcurrentQueue<string>();
        private readonly ThreadWithContext _thread = new ThreadWithContext("downloads");
        private readonly ProgressReporter<int> _progress = new ProgressReporter<int>();
        private TestServer _server;
        private RemoteResourceDownloadQueue<int, RemoteResource<int>> _queue;
        private RemoteResourceException _failure;

        private static byte[] Zip(string text)
        {
            var bytes = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the archive is disposed. Disposal
            // finishes the archive, which must happen before ToArray.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("content.txt").Open()))
            {
                writer.Write(text);
            }

            return bytes.ToArray();
        }

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_dir);
            _server = await TestServer.Start(async c =>
            {
                var name = c.Request.Path.Value.TrimStart('/');
                var hit = _hits.AddOrUpdate(name, 1, (_, n) => n + 1);
                if (name == "bundles")
                {
                    var url = $"http://{c.Request.Host}/";
                    // Ids are 1 to 6 in the order of the names: 1 a.zip, 2 b.zip, 3 c.zip, 4
                    // missing.zip, 5 bad.zip, 6 flaky.zip. Each id has one resource whose URL
                    // points back at this server.
                    var bundles = new[] { "a.zip", "b.zip", "c.zip", "missing.zip", "bad.zip", "flaky.zip" }
                        .Select((f, i) => (Id: i + 1, File: f))
                        .ToDictionary(x => x.Id, x => new[] { new { BundleId = x.Id, Url = url + x.File, FileName = x.File } });
                    await c.Response.WriteAsync(JsonConvert.SerializeObject(bundles));
                }
                else if (name == "missing.zip" || name == "flaky.zip" && hit == 1)
                {
                    c.Response.StatusCode = name == "missing.zip" ? 404 : 500;
                    await c.Response.WriteAsync("Not found");
                }
                else
                {
                    // bad.zip is three plain bytes, not an archive. Every other name gets a real
                    // zip holding "content of " plus its name.
                    var body = name == "bad.zip" ? new byte[] { 1, 2, 3 } : Zip("content of " + name);
                    c.Response.ContentLength = body.Length;
                    await c.Response.Body.WriteAsync(body);
                }
            });
        }

        public async Task DisposeAsync()
        {
            // The queue and its thread are disposed before the server and the folder, so no
            // download is still using them when they go.
            _queue?.Dispose();
            _thread.Dispose();
            await _server.DisposeAsync();
            Directory.Delete(_dir, true);
        }

        private async Task<RemoteResourceDownloadQueue<int, RemoteResource<int>>> Queue(RemoteResourceDownloadQueueSettings queueSettings)
        {
            var provider = new Provider(_server.Url + "/bundles");
            await provider.Initialize();
            var storage = new RemoteResourceStorage(_dir);
            var settings = new FileRemoteResourceSettings<int, RemoteResource<int>>(Path.Combine(_dir, "state.json"));
            // Two retries means a file that keeps failing verification is fetched twice before the
            // queue gives up.
            var downloader = new RemoteResourceDownloader<int, RemoteResource<int>>(
                new RemoteResourceDownloaderSettings { NumberOfConsequentDownloadRetries = 2 },
                new DownloadWorker(() => new HttpClient(), new DownloadWorkerSettings()),
                new RemoteResourceBundleRepository<int, RemoteResource<int>>(provider, settings),
                storage, settings, _progress, new ZipRemoteResourceVerifier(storage));
            _queue = new RemoteResourceDownloadQueue<int, RemoteResource<int>>(queueSettings, downloader, _progress, _thread);
            _queue.Downloaded += id => _events.Enqueue("downloaded " + id);
            _queue.DownloadPostponed += id => _events.Enqueue("postponed " + id);
            _queue.DownloadFailed += (id, e) =>
            {
                // The last failure is kept so tests can inspect its message and inner exception.
                _failure = e;
                _events.Enqueue("failed " + id);
            };
            return _queue;
        }

        private async Task<string[]> Events(int count)
        {
            // Polls up to 200 times, 25 ms apart (about five seconds), and returns whatever events
            // have arrived.
            for (var i = 0; i < 200 && _events.Count < count; i++)
            {
                await Task.Delay(25);
            }

            return _events.ToArray();
        }

        [Fact]
        public async Task BundlesDownloadInQueueOrderAreVerifiedAndStored()
        {
            var queue = await Queue(new RemoteResourceDownloadQueueSettings());
            foreach (var id in new[] { 1, 2, 3 })
            {
                queue.EnsureAllowedInLimitedMode(id);
                queue.EnqueueNonPriority(id);
            }

            Assert.Equal(new[] { "downloaded 1", "downloaded 2", "downloaded 3" }, await Events(3));
            using (var zip = ZipFile.OpenRead(Path.Combine(_dir, "b.zip")))
            using (var reader = new StreamReader(zip.GetEntry("content.txt").Open()))
            {
                Assert.Equal("content of b.zip", reader.ReadToEnd());
            }

            // A new settings object reads state.json again, so this checks what was written to
            // disk, not an in-memory copy.
            var stored = new FileRemoteResourceSettings<int, RemoteResource<int>>(Path.Combine(_dir, "state.json")).Get(2).Single();
            Assert.True(stored.IsDownloaded);
            Assert.Equal(ProgressState.Done, _progress.GetState(3));
            Assert.Equal(1f, _progress.GetProgress(3));
        }

        [Fact]
        public async Task AFailedDownloadIsReported()
        {
            var queue = await Queue(new RemoteResourceDownloadQueueSettings { FailDownloadOnError = true });

            queue.Enqueue(4);

            // Bundle 4 is a 404. The queue is expected to report a postponement first and then,
            // because FailDownloadOnError is set, a failure.
            Assert.Equal(new[] { "postponed 4", "failed 4" }, await Events(2));
            Assert.IsType<HttpRequestException>(_failure.InnerException);
            Assert.False(queue.IsInQueue(4));
        }

        [Fact]
        public async Task AnInvalidArchiveIsDownloadedAgainThenReported()
        {
            var queue = await Queue(new RemoteResourceDownloadQueueSettings { FailDownloadOnError = true });

            queue.Enqueue(5);

            Assert.Equal(new[] { "postponed 5", "failed 5" }, await Events(2));
            Assert.Equal("Max download retry count exceeded.", _failure.Message);
            // Two hits on bad.zip match the two allowed retries. No file with that name may be
            // left in the folder.
            Assert.Equal(2, _hits["bad.zip"]);
            Assert.False(File.Exists(Path.Combine(_dir, "bad.zip")));
        }

        [Fact]
        public async Task WithoutFailingOnErrorTheBundleIsTriedAgainAfterThePause()
        {
            // Without FailDownloadOnError, the 500 only postpones the bundle. After the 50 ms
            // pause it is fetched again and succeeds, making two hits.
            var queue = await Queue(new RemoteResourceDownloadQueueSettings { TimeoutAfterError = 50 });

            queue.Enqueue(6);

            Assert.Equal(new[] { "postponed 6", "downloaded 6" }, await Events(2));
            Assert.Equal(2, _hits["flaky.zip"]);
        }

        [Fact]
        public async Task InRestrictedModeBundlesWaitAndGoOnWhenUnlimited()
        {
            var queue = await Queue(new RemoteResourceDownloadQueueSettings());
            queue.SwitchDownloadMode(DownloadMode.Restricted);

            queue.EnqueueNonPriority(1);
            // 200 ms without events shows that a non-priority bundle waits in restricted mode
            // instead of downloading.
            await Task.Delay(200);

            Assert.Empty(_events);
            Assert.True(queue.IsDelayed(1));
            queue.SwitchDownloadMode(DownloadMode.Unlimited);
            Assert.Equal(new[] { "downloaded 1" }, await Events(1));
        }

        [Fact]
        public async Task ABackgroundBundleIsDownloadedInUnlimitedMode()
        {
            var queue = await Queue(new RemoteResourceDownloadQueueSettings());

            queue.EnqueueNonPriority(1);

            Assert.Equal(new[] { "downloaded 1" }, await Events(1));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AResumedDownloadFromAServerThatIgnoresRangesStartsOver(bool chunked)
        {
            // The target already holds the first two bytes and the offset says to resume at 2. The
            // server ignores ranges and sends the full three bytes.
            var source = new RemoteResource<int> { Url = _server.Url + "/bad.zip", Size = 3, Offset = 2 };
            var target = new MemoryStream();
            target.Write(new byte[] { 1, 2 });

            await new DownloadWorker(() => new HttpClient(), new DownloadWorkerSettings { ChunkedDownload = chunked })
                .Download(source, target, null, CancellationToken.None);

            // The expected result is the file once, not the old bytes followed by the full body.
            // Both chunked and unchunked modes must start over.
            Assert.Equal(new byte[] { 1, 2, 3 }, target.ToArray());
        }

        [Fact]
        public async Task AnErrorPageIsNotTakenForTheBundleList()
        {
            // The bundle list URL returns a 404 page. The provider must stay uninitialized instead
            // of parsing that page.
            var provider = new Provider(_server.Url + "/missing.zip");

            await provider.Initialize();

            Assert.False(provider.Initialized);
        }
    }
}
