/*
 * Times each outgoing request, then logs a text dump of the request, the elapsed time and either
 * the response or the exception before handing the outcome back. SendAsync captures any send
 * failure so Trace runs before the failure is rethrown with its original stack. Trace catches its
 * own errors, so a failure while building the dump is only logged as a warning and does not
 * replace the caller's result.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Http.Dev
{
    public class TracingHttpClientHandler : DelegatingHandler
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(TracingHttpClientHandler));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            // Holding the failure as ExceptionDispatchInfo lets it be rethrown later with its
            // original stack trace.
            ExceptionDispatchInfo error = null;
            var sw = Stopwatch.StartNew();
            try
            {
                response = await base
                    .SendAsync(request, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warn($"Unable to send request {request.RequestUri}", ex);
                error = ExceptionDispatchInfo.Capture(ex);
            }
            // Elapsed time is read before tracing, so the logged response time covers only the
            // send and not the body reads inside Trace.
            var elapsedMilliseconds = sw.ElapsedMilliseconds;
            await Trace(request, response, error?.SourceException, elapsedMilliseconds)
                .ConfigureAwait(false);
            // The rethrow comes after the trace, so failed requests are logged too; on success
            // error is null and this line does nothing.
            error?.Throw();
            return response;
        }

        private async Task Trace(HttpRequestMessage request, HttpResponseMessage response, Exception ex, long responseTime)
        {
            Log.Info($"Trace request {request.RequestUri}. Response time: {responseTime}");
            try
            {
                var sb = new StringBuilder();

                sb.Append("REQUEST:").AppendLine();
                sb.AppendFormat("{0} {1} HTTP/{2}", request.Method, request.RequestUri, request.Version);
                if (request.Content != null)
                {
                    sb.AppendLine();
                    sb.AppendFormat("Content-Type: {0}", request.Content.Headers.ContentType);
                    sb.AppendLine();
                    sb.AppendFormat("Content-Length: {0}", request.Content.Headers.ContentLength);
                    // A body is read only when the header reports a positive length; a null or
                    // zero length skips it.
                    if (request.Content.Headers.ContentLength > 0)
                    {
                        sb.AppendLine().AppendLine();
                        sb.Append(await request.Content.ReadAsStringAsync());
                    }
                }

                sb.AppendLine().AppendLine();
                sb.AppendFormat("RESPONSE TIME: {0}ms", responseTime);

                sb.AppendLine().AppendLine();
                sb.Append("RESPONSE:").AppendLine();

                // One of three endings is written: the response, the exception text, or FAILED
                // when there is neither.
                if (response != null)
                {
                    sb.AppendFormat("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.StatusCode);
                    sb.AppendLine();
                    sb.AppendFormat("Server: {0}", response.Headers.Server);
                    sb.AppendLine();
                    sb.AppendFormat("Date: {0}", response.Headers.Date);
                    sb.AppendLine();
                    sb.AppendFormat("Content-Length: {0}", response.Content.Headers.ContentLength);
                    if (response.Content.Headers.ContentLength > 0)
                    {
                        sb.AppendLine().AppendLine();
                        sb.Append(await response.Content.ReadAsStringAsync());
                    }
                }
                else if (ex != null)
                {
                    sb.AppendLine(ex.ToString());
                }
                else
                {
                    sb.AppendLine("FAILED");
                }

                // The whole dump goes out as one trace entry, framed by newlines.
                Log.Trace($"{Environment.NewLine}{sb}{Environment.NewLine}");
            }
            catch (Exception traceException)
            {
                Log.Warn($"Unable to trace request {request.RequestUri}", traceException);
            }
        }
    }
}
