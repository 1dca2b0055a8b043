// Stand-in for OkHttp's messages: headers, media types, requests and responses with their bodies.
// A body is a .NET stream; Okio's sources are that stream seen through an optional decompressor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Runtime;
using Square.OkIO;

namespace Square.OkHttp3
{
    [Register("okhttp3/Headers", DoNotGenerateAcw = true)]
    public sealed class Headers : Java.Lang.Object
    {
        internal readonly List<(string Name, string Value)> Pairs;

        internal Headers(IEnumerable<(string, string)> pairs) { Pairs = pairs.ToList(); }

        public string Get(string name) => Values(name).LastOrDefault();
        public IList<string> Values(string name) => Pairs.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).ToList();

        /// <summary>Names in lower case, each with its values in order.</summary>
        public IDictionary<string, IList<string>> ToMultimap()
        {
            // Keys are lower-cased and the map compares them ordinally, so a lookup by a
            // mixed-case name such as "Content-Type" finds nothing. OkHttp's map compares names
            // case-insensitively and finds it.
            var map = new SortedDictionary<string, IList<string>>(StringComparer.Ordinal);
            foreach (var (name, value) in Pairs) {
                var key = name.ToLowerInvariant();
                if (!map.TryGetValue(key, out var values))
                    map[key] = values = new List<string>();
                values.Add(value);
            }
            return map;
        }

        public Builder NewBuilder() => new Builder(Pairs);

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<(string, string)> pairs;
            internal Builder(IEnumerable<(string, string)> pairs) { this.pairs = pairs.ToList(); }

            /// <summary>
            /// No check of the name or value here, unlike OkHttp, which throws
            /// IllegalArgumentException for an empty name or a character it does not allow in a
            /// header.
            /// </summary>
            public Builder Add(string name, string value) { pairs.Add((name, value)); return this; }
            public Builder RemoveAll(string name) { pairs.RemoveAll(p => string.Equals(p.Item1, name, StringComparison.OrdinalIgnoreCase)); return this; }
            public Builder Set(string name, string value) => RemoveAll(name).Add(name, value);
            public Headers Build() => new Headers(pairs);
        }
    }

    [Register("okhttp3/MediaType", DoNotGenerateAcw = true)]
    public sealed class MediaType : Java.Lang.Object
    {
        readonly string text;
        MediaType(string text) { this.text = text; }

        /// <summary>
        /// Any text containing a slash is accepted as is. OkHttp parses the type, subtype and
        /// parameters and gives null for text not in that form.
        /// </summary>
        public static MediaType Parse(string text) => string.IsNullOrWhiteSpace(text) || !text.Contains('/') ? null : new MediaType(text.Trim());

        public Encoding Charset()
        {
            foreach (var parameter in text.Split(';').Skip(1)) {
                var pair = parameter.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("charset", StringComparison.OrdinalIgnoreCase)) {
                    try { return Encoding.GetEncoding(pair[1].Trim().Trim('"')); }
                    catch (ArgumentException) { return null; }
                }
            }
            return null;
        }

        public override string ToString() => text;
    }

    [Register("okhttp3/RequestBody", DoNotGenerateAcw = true)]
    public class RequestBody : Java.Lang.Object
    {
        internal RequestBody(byte[] content, MediaType contentType)
        {
            Content = content;
            ContentTypeValue = contentType;
        }

        internal byte[] Content { get; }
        internal MediaType ContentTypeValue { get; }

        public static RequestBody Create(byte[] content) => Create(content, null);
        public static RequestBody Create(byte[] content, MediaType contentType) => new RequestBody(content ?? throw new ArgumentNullException(nameof(content)), contentType);
        /// <summary>
        /// Where the media type names no charset, this stub encodes UTF-8 and leaves the media type
        /// unchanged; OkHttp also appends "; charset=utf-8" to the content type in that case.
        /// </summary>
        public static RequestBody Create(string content, MediaType contentType) => Create((contentType?.Charset() ?? Encoding.UTF8).GetBytes(content), contentType);

        public MediaType ContentType() => ContentTypeValue;
        public long ContentLength() => Content.Length;
    }

    [Register("okhttp3/Request", DoNotGenerateAcw = true)]
    public sealed class Request : Java.Lang.Object
    {
        internal Request(Uri url, string method, Headers headers, RequestBody body)
        {
            UrlValue = url;
            MethodValue = method;
            HeadersValue = headers;
            BodyValue = body;
        }

        internal Uri UrlValue { get; }
        internal string MethodValue { get; }
        internal Headers HeadersValue { get; }
        internal RequestBody BodyValue { get; }

        public string Method() => MethodValue;
        public Headers Headers() => HeadersValue;
        public string Header(string name) => HeadersValue.Get(name);
        public RequestBody Body() => BodyValue;
        public Builder NewBuilder() => new Builder(this);
        public override string ToString() => "Request{method=" + MethodValue + ", url=" + UrlValue + "}";

        public sealed class Builder : Java.Lang.Object
        {
            Uri url;
            string method = "GET";
            Headers.Builder headers = new Headers.Builder(Array.Empty<(string, string)>());
            RequestBody body;

            public Builder() { }

            internal Builder(Request request)
            {
                url = request.UrlValue;
                method = request.MethodValue;
                headers = request.HeadersValue.NewBuilder();
                body = request.BodyValue;
            }

            public Builder Url(string url)
            {
                if (url.StartsWith("ws:", StringComparison.OrdinalIgnoreCase))
                    url = "http:" + url.Substring(3);
                else if (url.StartsWith("wss:", StringComparison.OrdinalIgnoreCase))
                    url = "https:" + url.Substring(4);
                if (!Uri.TryCreate(url, UriKind.Absolute, out var parsed) || (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps))
                    throw new Java.Lang.IllegalArgumentException("Expected URL scheme 'http' or 'https' but was '" + url + "'");
                this.url = parsed;
                return this;
            }

            public Builder Header(string name, string value) { headers.Set(name, value); return this; }
            public Builder AddHeader(string name, string value) { headers.Add(name, value); return this; }
            public Builder RemoveHeader(string name) { headers.RemoveAll(name); return this; }

            public Builder Get() => Method("GET", null);
            public Builder Delete() => Method("DELETE", RequestBody.Create(Array.Empty<byte>()));
            public Builder Post(RequestBody body) => Method("POST", body);
            public Builder Put(RequestBody body) => Method("PUT", body);
            public Builder Patch(RequestBody body) => Method("PATCH", body);

            public Builder Method(string method, RequestBody body)
            {
                if (string.IsNullOrEmpty(method))
                    throw new Java.Lang.IllegalArgumentException("method.isEmpty() == true");
                if (body == null && (method == "POST" || method == "PUT" || method == "PATCH" || method == "PROPPATCH" || method == "REPORT"))
                    throw new Java.Lang.IllegalArgumentException("method " + method + " must have a request body.");
                if (body != null && (method == "GET" || method == "HEAD"))
                    throw new Java.Lang.IllegalArgumentException("method " + method + " must not have a request body.");
                this.method = method;
                this.body = body;
                return this;
            }

            public Request Build() => new Request(url ?? throw new Java.Lang.IllegalStateException("url == null"), method, headers.Build(), body);
        }
    }

    [Register("okhttp3/ResponseBody", DoNotGenerateAcw = true)]
    public sealed class ResponseBody : Java.Lang.Object
    {
        readonly IBufferedSource source;
        readonly MediaType contentType;
        readonly long contentLength;

        ResponseBody(IBufferedSource source, MediaType contentType, long contentLength)
        {
            this.source = source;
            this.contentType = contentType;
            this.contentLength = contentLength;
        }

        public static ResponseBody Create(IBufferedSource content, MediaType contentType, long contentLength) => new ResponseBody(content, contentType, contentLength);

        public MediaType ContentType() => contentType;
        /// <summary>The length in bytes, or -1 where it is not known.</summary>
        public long ContentLength() => contentLength;
        public IBufferedSource Source() => source;
        public Stream ByteStream() => ((IStreamSource)source).Stream;

        /// <summary>
        /// Reads to the end without comparing against ContentLength; OkHttp throws an IOException
        /// when a known Content-Length and the bytes read disagree.
        /// </summary>
        public async Task<byte[]> BytesAsync()
        {
            using (var stream = ByteStream())
            using (var buffer = new MemoryStream()) {
                await stream.CopyToAsync(buffer).ConfigureAwait(false);
                return buffer.ToArray();
            }
        }

        public async Task<string> StringAsync()
        {
            var bytes = await BytesAsync().ConfigureAwait(false);
            using (var reader = new StreamReader(new MemoryStream(bytes), contentType?.Charset() ?? Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        protected override void Dispose(bool disposing)
        {
            ((IStreamSource)source).Stream.Dispose();
            base.Dispose(disposing);
        }
    }

    [Register("okhttp3/Response", DoNotGenerateAcw = true)]
    public sealed class Response : Java.Lang.Object
    {
        readonly Request request;
        readonly int code;
        readonly string message;
        readonly Headers headers;
        readonly ResponseBody body;

        internal Response(Request request, int code, string message, Headers headers, ResponseBody body)
        {
            this.request = request;
            this.code = code;
            this.message = message;
            this.headers = headers;
            this.body = body;
        }

        public Request Request() => request;
        public int Code() => code;
        public string Message() => message;
        public Headers Headers() => headers;
        public IList<string> Headers(string name) => headers.Values(name);
        public string Header(string name) => headers.Get(name);
        public ResponseBody Body() => body;
        public Builder NewBuilder() => new Builder(this);
        /// <summary>
        /// A null body makes this a no-op here, while OkHttp throws IllegalStateException when
        /// closing a response that has no body.
        /// </summary>
        public void Close() => body?.Dispose();

        public sealed class Builder : Java.Lang.Object
        {
            readonly Request request;
            readonly int code;
            readonly string message;
            Headers headers;
            ResponseBody body;

            internal Builder(Response response)
            {
                request = response.request;
                code = response.code;
                message = response.message;
                headers = response.headers;
                body = response.body;
            }

            public Builder Headers(Headers headers) { this.headers = headers; return this; }
            public Builder Body(ResponseBody body) { this.body = body; return this; }
            public Response Build() => new Response(request, code, message, headers, body);
        }
    }
}
