using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EventStreaming
{
    /// <summary>
    /// Posts a batch to its URL as a JSON array of the events' fields; a non-success status
    /// throws, so the dispatcher keeps the batch for the next dispatch.
    /// </summary>
    public class HttpEventSender : IEventSender
    {
        private readonly Func<HttpClient> _createClient;

        public HttpEventSender(Func<HttpClient> createClient)
        {
            _createClient = createClient;
        }

        public async Task SendEvents(string url, IEnumerable<EventModel> events)
        {
            var json = JsonConvert.SerializeObject(events.Select(e => e.Data));
            using (var client = _createClient())
            using (var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
