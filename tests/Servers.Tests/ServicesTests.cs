using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EventStreaming;
using Newtonsoft.Json;
using RemoteResources;
using Slots.Common.Analytics.EventStreaming.Events;
using StandIns;

namespace Servers.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Polls every 50 ms up to 200 times, about ten seconds, and returns either way, leaving
        /// the caller's assertions to report a timeout.
        /// </summary>
        private static async Task Eventually(Func<bool> done)
        {
            for (var i = 0; i < 200 && !done(); i++)
            {
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task EventStreamingConfiguresItselfFromTheServerAndSendsTheGamesEvents()
        {
            await using var server = await EventStreamingServer.StartAsync(0);
            var service = new EventStreamingService(new EventDispatcher(new HttpEventSender(() => new HttpClient()), new EventModelFormatter(), null));
            await service.Configure(server.ConfigUrl, null, () => new HttpClient()).WaitAsync(TimeSpan.FromSeconds(20));
            service.SetVariable("user_id", "7");
            // Set after Configure, at 100 ms, so the event below goes out well within Eventually's
            // window.
            service.DispatchPeriod = TimeSpan.FromMilliseconds(100);

            service.SendEvent(EsEvents.VideoFail("intro.mp4", "no decoder"));

            await Eventually(() => !server.Events.IsEmpty);
            // Single: exactly one event reached the server.
            var e = Assert.Single(server.Events);
            // VideoFail must arrive with event_type "video_fail" and its first argument as url.
            Assert.Equal("video_fail", (string)e["event_type"]);
            Assert.Equal("intro.mp4", (string)e["url"]);
            // Reset to zero as the last step, before the server is disposed.
            service.DispatchPeriod = TimeSpan.Zero;
        }

        [Fact]
        public async Task RemoteResourceBundlesListedByTheServerAreDownloadedAndStored()
        {
            // A fresh folder under the temp path, made unique by a GUID, holds the server's bundle
            // sources and, under client, the downloaded files.
            var root = Path.Combine(Path.GetTempPath(), "resources-" + Guid.NewGuid().ToString("N"));
            var target = Path.Combine(root, "client");
            foreach (var name in new[] { "lobby", "machine" })
            {
                // Each bundle is a folder with one text file, and the server is handed the root.
                Directory.CreateDirectory(Path.Combine(root, "bundles", name));
                File.WriteAllText(Path.Combine(root, "bundles", name, "content.txt"), "content of " + name);
            }

            await using var server = await RemoteResourcesServer.StartAsync(0, root);
            var provider = new BundleProvider(server.BundlesUrl);
            await provider.Initialize();
            var storage = new RemoteResourceStorage(target);
            var settings = new FileRemoteResourceSettings<int, RemoteResource<int>>(Path.Combine(target, "state.json"));
            var progress = new ProgressReporter<int>();
            using var thread = new ThreadWithContext("downloads");
            // The downloader gets a worker that makes a new HttpClient per call, a repository over
            // the provider's listing and the settings file, the storage under target, the shared
            // progress reporter and a zip verifier over the same storage. The queue runs on the
            // downloads thread.
            using var queue = new RemoteResourceDownloadQueue<int, RemoteResource<int>>(new RemoteResourceDownloadQueueSettings(),
                new RemoteResourceDownloader<int, RemoteResource<int>>(new RemoteResourceDownloaderSettings(),
                    new DownloadWorker(() => new HttpClient(), new DownloadWorkerSettings()),
                    new RemoteResourceBundleRepository<int, RemoteResource<int>>(provider, settings),
                    storage, settings, progress, new ZipRemoteResourceVerifier(storage)),
                progress, thread);
            var downloaded = new List<int>();
            // Downloaded may be raised off the test thread, so the list is locked both when adding
            // and when reading.
            queue.Downloaded += id => { lock (downloaded) downloaded.Add(id); };

            queue.Enqueue(1);
            queue.Enqueue(2);

            await Eventually(() => { lock (downloaded) return downloaded.Count == 2; });
            // Sorted because the order in which the two downloads finish is not fixed.
            Assert.Equal(new[] { 1, 2 }, downloaded.OrderBy(i => i));
            // The machine bundle is stored as machine.zip under target and holds the content.txt
            // written above.
            using var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(target, "machine.zip"));
            Assert.Equal("content of machine", new StreamReader(zip.GetEntry("content.txt").Open()).ReadToEnd());
        }

        private sealed class BundleProvider : RemoteResourceProvider<int, RemoteResource<int>>
        {
            /// <summary>
            /// The server's listing is read as a map from an int id to that id's resources.
            /// </summary>
            public BundleProvider(string url) : base(() => new HttpClient(),
                json => JsonConvert.DeserializeObject<Dictionary<int, List<RemoteResource<int>>>>(json))
            {
                // A get-only auto-property can be assigned only in a constructor, as here, and
                // this assignment runs after the base constructor.
                RemoteResourcesUrl = url;
            }

            public override string RemoteResourcesUrl { get; }
        }
    }
}
