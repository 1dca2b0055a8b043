/*
 * Turns one API call into one HTTP exchange. MakeRequestAsync builds the address, picks the body
 * from the serializer or from the route's placement, adds the route's headers, sends the request
 * and reads the reply. Fields supplies the pairs for both the query string and the form, and
 * Method maps the engine's verb to the HTTP one. A client comes from the injected factory for each
 * call and is disposed after it, so only the base address lasts between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ApiCommunication.Network;
using Core.Http;
using Newtonsoft.Json;

namespace Slots.Common.API.RequestConveyor
{
    /// <summary>
    /// The request conveyor over HTTP: each call goes to the route's server (the conveyor's server
    /// address where the route's server adds none) with the session's client that the host hands
    /// in; a body without serializer goes as the body object's properties, in a form or in the
    /// query; the answer is JSON read as T. A refused call throws unless its address expects it.
    /// </summary>
    public class RequestConveyorWithSessionCheck : IRequestConveyorWithSessionCheck
    {
        private readonly string _serverUrl;
        private readonly Func<HttpClient> _createClient;

        public RequestConveyorWithSessionCheck(string serverUrl, Func<HttpClient> createClient)
        {
            // A trailing slash is trimmed so that joining with "/" leaves exactly one.
            _serverUrl = serverUrl.TrimEnd('/');
            _createClient = createClient;
        }

        public async Task<T> MakeRequestAsync<T>(RpcAddress address, Func<object> requestFactory,
            Func<object, string> serializer = null, string contentType = null)
        {
            var request = requestFactory?.Invoke();
            // A route that names its own non-empty server takes the place of the conveyor's base
            // address.
            var server = string.IsNullOrEmpty(address.ServerCommunicator?.ServerUrl) ? _serverUrl : address.ServerCommunicator.ServerUrl.TrimEnd('/');
            // For example, a server of "api" and a method of "/spin" give "api/spin".
            var url = $"{server}/{address.RpcMethod.TrimStart('/')}";
            HttpContent content = null;
            if (serializer != null)
            {
                // A serializer wins over the route's placement, and the content type falls back to
                // JSON.
                content = new StringContent(serializer(request), Encoding.UTF8, contentType ?? "application/json");
            }
            else if (address.RequestPlacement == RequestPlacement.QueryString)
            {
                // Keys and values are escaped one by one, and a property whose value is null goes
                // as "name=".
                var query = string.Join("&", Fields(request).Select(f => $"{Uri.EscapeDataString(f.Key)}={Uri.EscapeDataString(f.Value)}"));
                // With no fields the URL gets no "?", and this branch sends no body.
                url = query.Length == 0 ? url : $"{url}?{query}";
            }
            else
            {
                content = new FormUrlEncodedContent(Fields(request));
            }

            using (var client = _createClient())
            using (var message = new HttpRequestMessage(Method(address.HttpMethod), url) { Content = content })
            {
                foreach (var header in address.Headers ?? new Dictionary<string, string>())
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                using (var response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An address that expects a non-success status has its body read as T instead
                    // of throwing.
                    if (!response.IsSuccessStatusCode && !address.ExpectNonSuccessStatusCode)
                    {
                        throw new HttpRequestException($"The server refused {address.RpcMethod}: {(int)response.StatusCode} {text}");
                    }

                    // An empty body gives default(T), null for a reference type and 0 for a
                    // number, instead of a JSON error.
                    return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Fields(object request)
        {
            // Only readable properties without index parameters count, so a null request sends an
            // empty form or no query.
            return request == null
                ? Enumerable.Empty<KeyValuePair<string, string>>()
                : request.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(request), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty));
        }

        private static System.Net.Http.HttpMethod Method(Core.Http.HttpMethod method)
        {
            switch (method)
            {
                case Core.Http.HttpMethod.Get:
                    return System.Net.Http.HttpMethod.Get;
                case Core.Http.HttpMethod.Put:
                    return System.Net.Http.HttpMethod.Put;
                case Core.Http.HttpMethod.Delete:
                    return System.Net.Http.HttpMethod.Delete;
                // Any other verb, Post included, goes as POST.
                default:
                    return System.Net.Http.HttpMethod.Post;
            }
        }
    }
}
