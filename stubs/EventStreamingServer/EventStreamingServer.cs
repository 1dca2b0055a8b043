// Stand-in for the event-streaming collector that 021's service configures itself from and sends
// its batches to. GET /config gives the events config: every event type the program's files
// declare (016's analytics events), sent in full (percent 100) to this server's /events. POST
// /events takes a batch (a JSON array of each event's fields) and keeps its events; a body that
// is no such array is refused, so the client keeps the batch for its next dispatch.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class EventStreamingServer : StandInServer
    {
        /// <summary>The event types the program declares.</summary>
        public static readonly string[] EventTypes = { "video_fail", "application_error", "low_memory", "user_audio_volume_change" };

        /// <summary>The events received, each as its fields.</summary>
        public readonly ConcurrentQueue<JObject> Events = new ConcurrentQueue<JObject>();

        private EventStreamingServer()
        {
        }

        public static async Task<EventStreamingServer> StartAsync(int port)
        {
            var server = new EventStreamingServer();
            await server.ListenAsync(port);
            return server;
        }

        public string ConfigUrl => Url + "/config";

        protected override void Map(WebApplication app)
        {
            app.MapGet("/config", Config);
            app.MapPost("/events", Collect);
        }

        private Task Config(HttpContext context)
        {
            var types = new JObject();
            foreach (var type in EventTypes)
            {
                types[type] = string.Empty;
            }

            return WriteJson(context.Response, new JObject
            {
                ["esconfig"] = new JObject
                {
                    ["base"] = new JObject
                    {
                        ["event"] = new JObject { ["eventGroup"] = "client", ["eventSubGroup"] = "game", ["percent"] = 100, ["uri"] = Url + "/events" }
                    },
                    ["events"] = new JArray(new JObject { ["types"] = types })
                }
            });
        }

        private async Task Collect(HttpContext context)
        {
            JArray batch;
            try
            {
                batch = JArray.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            }
            catch (JsonException)
            {
                context.Response.StatusCode = 400;
                return;
            }

            foreach (var e in batch)
            {
                if (e is JObject fields)
                {
                    Events.Enqueue(fields);
                }
            }
        }
    }
}
