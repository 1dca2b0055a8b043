// Stand-in for Sentry's server (a crash-report service that is not rebuilt): it takes the
// envelopes that the Sentry SDK posts to /api/{project}/envelope/ (gzip-compressed or not: a
// header line, then items, each an item header with its type and length and the item's payload)
// and keeps the events among them in memory for the server's life; each envelope is answered
// with its event's id. Dsn is the address that points the SDK at it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class SentryServer : StandInServer
    {
        public const string Project = "1";
        public const string PublicKey = "standin";

        private readonly ConcurrentQueue<JObject> _events = new ConcurrentQueue<JObject>();

        private SentryServer()
        {
        }

        /// <summary>The DSN of the server's project.</summary>
        public string Dsn => Url.Replace("://", "://" + PublicKey + "@") + "/" + Project;

        /// <summary>The events received, oldest first.</summary>
        public IReadOnlyCollection<JObject> Events => _events.ToArray();

        public static async Task<SentryServer> StartAsync(int port)
        {
            var server = new SentryServer();
            await server.ListenAsync(port);
            return server;
        }

        protected override void Map(WebApplication app)
        {
            app.MapPost("/api/{project}/envelope/", Envelope);
        }

        private async Task Envelope(HttpContext context)
        {
            var body = new MemoryStream();
            var input = context.Request.Headers.ContentEncoding.ToString().Contains("gzip")
                ? new GZipStream(context.Request.Body, CompressionMode.Decompress)
                : context.Request.Body;
            await input.CopyToAsync(body);
            var bytes = body.ToArray();
            var position = 0;
            var header = JObject.Parse(ReadLine(bytes, ref position));
            while (position < bytes.Length)
            {
                var line = ReadLine(bytes, ref position);
                if (line.Trim().Length == 0)
                    continue;
                var itemHeader = JObject.Parse(line);
                string payload;
                if (itemHeader["length"] is JToken length)
                {
                    payload = Encoding.UTF8.GetString(bytes, position, (int)length);
                    position = Math.Min(bytes.Length, position + (int)length + 1);
                }
                else
                {
                    payload = ReadLine(bytes, ref position);
                }
                if ((string)itemHeader["type"] == "event")
                    _events.Enqueue(JObject.Parse(payload));
            }
            await WriteJson(context.Response, new JObject { ["id"] = header["event_id"] });
        }

        private static string ReadLine(byte[] bytes, ref int position)
        {
            var end = Array.IndexOf(bytes, (byte)'\n', position);
            if (end < 0)
                end = bytes.Length;
            var line = Encoding.UTF8.GetString(bytes, position, end - position);
            position = end + 1;
            return line;
        }
    }
}
