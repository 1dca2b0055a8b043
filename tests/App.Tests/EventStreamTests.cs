using System.IO;
using System.Threading.Tasks;
using Autofac;
using EventStreaming;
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

                for (var i = 0; i < 100 && servers.EventStreaming.Events.IsEmpty; i++)
                    await Task.Delay(100);
                var sent = Assert.Single(servers.EventStreaming.Events);
                Assert.Equal("intro.mp4", (string)sent["url"]);
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
