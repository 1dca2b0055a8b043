/*
 * Downloads a remote resource into a caller-supplied stream and records progress in the source's
 * Offset and Size, so an interrupted transfer can resume. PrepareItem settles Size according to
 * the size-check policy, either from a HEAD request or from the value already stored. Download
 * then chooses a resume point: it keeps a nonzero Offset, or, if Offset is 0 and the stream
 * already holds data, checks the server against the last whole 64 KiB block on disk. It trims the
 * stream to that point and fetches the rest with ranged GETs, in 1 MiB chunks or in one request.
 * Every request uses a fresh client from the factory and disposes it afterwards.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace RemoteResources
{
    public class DownloadWorker
    {
        /// <summary>
        /// Size of each read from the response and of the block compared by FindValidOffset.
        /// </summary>
        private const int BufferSize = 64 * 1024;
        /// <summary>
        /// The chunk range is inclusive, so each full chunk request asks for ChunkSize + 1 bytes.
        /// </summary>
        private const int ChunkSize = 1024*1024;

        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(DownloadWorker));

        private readonly Func<HttpClient> _getClient;
        private readonly DownloadWorkerSettings _settings;

        public DownloadWorker(Func<HttpClient> getClient, DownloadWorkerSettings settings)
        {
            this._getClient = getClient;
            this._settings = settings;
        }

        /// <summary>
        /// Only adjusts Size and Offset and may empty the target stream; no body is fetched here,
        /// and the None policy leaves the source untouched.
        /// </summary>
        public async Task PrepareItem(IDownloadable source, Stream targetStream, CancellationToken token)
        {
            if (_settings.SizeCheckPolicy == ResourceSizeCheckPolicy.AlwaysMakeHeadRequest)
            {
                UpdateSourceWithSize(source, await GetSizeUsingHeadRequest(source.Url, token), targetStream);
            }
            else if (_settings.SizeCheckPolicy == ResourceSizeCheckPolicy.TryLocalFallbackToHeadRequest)
            {
                if (source.Size == 0)
                {
                    UpdateSourceWithSize(source, await GetSizeUsingHeadRequest(source.Url, token), targetStream);
                }
            }
            else if (_settings.SizeCheckPolicy == ResourceSizeCheckPolicy.AlwaysUseLocalSize)
            {
                if (source.Size == 0)
                {
                    throw new RemoteResourceException("Resource has zero size while setting 'SizeCheckPolicy' is set to AlwaysUseLocalSize. " + 
                                                      "Either resource size should defined or policy should be less strict");
                }
            }
        }

        public async Task Download(IDownloadable source, Stream targetStream, IProgressReporter progressReporter, CancellationToken token)
        {
            // Runs first so the stream is trimmed and positioned at source.Offset before any bytes
            // are appended.
            await SetOffset(source, targetStream, progressReporter, token);
            if (_settings.ChunkedDownload)
            {
                // Download does not call PrepareItem, so a zero Size here means the caller never
                // established a length, and chunk ranges cannot be computed without one.
                if (source.Size == 0)
                {
                    throw new RemoteResourceException("Resource has zero size while setting 'ChunkedDownload' is set to true. " +
                        "Either resource size should be defined or chunked download should not be used");
                }
                await DownloadWithChunks(source, targetStream, progressReporter, token);
            }
            else
            {
                await DownloadInOneRequest(source, targetStream, progressReporter, token);
            }
            
        }

        /// <summary>
        /// Each pass requests the inclusive range from Offset to Offset + ChunkSize, clipped to
        /// Size - 1. With Size 3,000,000 the ranges are 0–1,048,576, then 1,048,577–2,097,153, then
        /// 2,097,154–2,999,999. The loop ends once ReadContentAsync has advanced Offset to Size.
        /// </summary>
        public async Task DownloadWithChunks(IDownloadable source, Stream targetStream, IProgressReporter progressReporter, CancellationToken token)
        {
            var buffer = new byte[BufferSize];
            while (source.Offset < source.Size)
            {
                int startOffset = source.Offset;
                int endOffset = startOffset + ChunkSize;
                if (endOffset >= source.Size)
                {
                    endOffset = source.Size - 1;
                }

                await DownloadChunk(source, targetStream, progressReporter, startOffset, endOffset, buffer, token);
            }
        }

        private async Task DownloadChunk(IDownloadable source, Stream targetStream, IProgressReporter progressReporter, 
            long startOffset, long endOffset, byte[] buffer, CancellationToken token)
        {
            using (var requestMessage = new HttpRequestMessage())
            {
                requestMessage.Method = HttpMethod.Get;
                requestMessage.RequestUri = new Uri(source.Url);
                requestMessage.Headers.Range = new RangeHeaderValue(startOffset, endOffset);

                using (var client = CreateClient())
                {
                    var response = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, token);
                    
                    using (response)
                    {
                        token.ThrowIfCancellationRequested();
                        response.EnsureSuccessStatusCode();
                        // A nonzero start answered with anything other than 206 means the server
                        // ignored the range and is sending the whole body, so the local state is
                        // wiped and writing restarts at byte 0.
                        if (startOffset != 0 && response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                        {
                            source.Offset = 0;
                            targetStream.SetLength(0);
                            targetStream.Seek(0, SeekOrigin.Begin);
                        }
                        await ReadContentAsync(source, response.Content, targetStream, progressReporter, buffer, token);

                        // After an inclusive range ends at endOffset, the next unwritten byte is
                        // endOffset + 1, so any short or long body fails here.
                        if (source.Offset - 1 != endOffset)
                        {
                            throw new RemoteResourceInvalidException("End offset mismatch");
                        }
                    }
                }
            }
        }

        private async Task DownloadInOneRequest(IDownloadable source, Stream targetStream, IProgressReporter progressReporter, CancellationToken token)
        {
            var buffer = new byte[BufferSize];
            var uri = new Uri(source.Url);
            using (var client = CreateClient())
            {
                using (var requestMessage = new HttpRequestMessage())
                {
                    requestMessage.Method = HttpMethod.Get;
                    requestMessage.RequestUri = uri;
                    // With no Range header the server returns the whole resource from byte 0.
                    if (source.Offset != 0)
                    {
                        requestMessage.Headers.Range = new RangeHeaderValue(source.Offset, null);
                    }
                    
                    using (var response = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        token.ThrowIfCancellationRequested();
                        response.EnsureSuccessStatusCode();
                        if (source.Offset != 0 && response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                        {
                            source.Offset = 0;
                            targetStream.SetLength(0);
                            targetStream.Seek(0, SeekOrigin.Begin);
                        }

                        // SetOffset clamps Offset to Size, so when Size is 0 no Range header was
                        // sent and Content-Length here is the full length. A missing header yields
                        // 0.
                        if (source.Size == 0)
                        {
                            source.Size = (int)response.Content.Headers.ContentLength.GetValueOrDefault();
                        }
                        await ReadContentAsync(source, response.Content, targetStream, progressReporter, buffer, token);
                        // Under the None policy the byte count actually received becomes the size.
                        // Under the other policies the total must match exactly.
                        if (_settings.SizeCheckPolicy == ResourceSizeCheckPolicy.None)
                        {
                            source.Size = source.Offset;
                        }
                        else if(source.Offset != source.Size)
                        {
                            throw new RemoteResourceInvalidException("End offset mismatch");
                        }
                    }
                }
            }
        }

        private async Task ReadContentAsync(IDownloadable source, HttpContent content, Stream targetStream, 
            IProgressReporter progressReporter, byte[] buffer, CancellationToken token)
        {
            // Both obtaining the stream and each read are passed through WithCancellationIf, using
            // the token and the ForceCancelReadOnTokenCancel setting.
            using (Stream stream = await content.ReadAsStreamAsync().WithCancellationIf(token, _settings.ForceCancelReadOnTokenCancel))
            {
                token.ThrowIfCancellationRequested();

                if (_settings.SetReadTimeout)
                {
                    if (stream.CanTimeout)
                    {
                        // ReadTimeout is in whole milliseconds, so the TimeSpan is truncated to an
                        // int.
                        stream.ReadTimeout = (int) _settings.ReadTimeout.TotalMilliseconds;
                    }
                    else
                    {
                        Log.Debug($"Response stream {nameof(stream.CanTimeout)} == false");
                    }
                }

                int bytesRead;
                while ((bytesRead = await stream.ReadAsync(buffer, 0, BufferSize, token).WithCancellationIf(token, _settings.ForceCancelReadOnTokenCancel)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    // The write and flush happen before Offset grows, so Offset never counts bytes
                    // that have not yet been handed to the target stream.
                    await targetStream.WriteAsync(buffer, 0, bytesRead, token);
                    token.ThrowIfCancellationRequested();
                    targetStream.Flush();
                    source.Offset += bytesRead;

                    if (progressReporter != null)
                    {
                        progressReporter.Report();
                    }
                }
            }
        }

        /// <summary>
        /// A size that matches the stored nonzero Size keeps Offset, which allows resuming. A
        /// first-time size starts from 0 but leaves the stream alone, because SetOffset later
        /// decides how much of it is reusable.
        /// </summary>
        private static void UpdateSourceWithSize(IDownloadable source, int size, Stream targetStream)
        {
            if (source.Size == 0)
            {
                source.Size = size;
                source.Offset = 0;
            }
            // Resource changed on server
            else if (source.Size != size)
            {
                source.Size = size;
                // Reset our resource state
                source.Offset = 0;
                if (targetStream.Length > 0)
                {
                    targetStream.SetLength(0);
                }
            }
        }

        private async Task SetOffset(IDownloadable source, Stream targetStream, IProgressReporter progressReporter, CancellationToken token)
        {
            // Offset 0 with a non-empty stream means leftover data of unknown validity, so it is
            // checked against the server before any of it is kept.
            if (source.Offset == 0 && targetStream.Length > 0)
            {
                source.Offset = await FindValidOffset(source.Url, targetStream, token);
            }
            // This clamp applies even when Size is still 0, in which case any offset found above
            // falls back to 0 and the download starts over.
            if (source.Offset > source.Size)
            {
                source.Offset = source.Size;
            }

            if (source.Offset > 0 && progressReporter != null)
            {
                progressReporter.Report();
            }

            // Cuts off anything beyond the resume point, such as a partial trailing block, so
            // appended bytes line up with the server's.
            targetStream.SetLength(source.Offset);
            targetStream.Seek(source.Offset, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reuses existing data only up to the last whole block. With Length 200,000 and BufferSize
        /// 65,536 the remainder is 3,392, so startOffset is 196,608. It fetches bytes
        /// 131,072–196,607 and returns 196,608 only if that block matches the local copy exactly.
        /// Any shortfall or mismatch returns 0.
        /// </summary>
        private async Task<int> FindValidOffset(string url, Stream targetStream, CancellationToken token)
        {
            byte[] rightValue = null;
            byte[] expectedValue = null;

            int startOffset = (int)(targetStream.Length - targetStream.Length % BufferSize);
            // Less than one full block on disk leaves nothing to verify, so reuse is skipped.
            if (startOffset < BufferSize)
            {
                return 0;
            }

            using (var requestMessage = new HttpRequestMessage())
            {
                // No Method is set, so the HttpRequestMessage default of GET is used.
                requestMessage.RequestUri = new Uri(url);
                requestMessage.Headers.Range = new RangeHeaderValue(startOffset - BufferSize, startOffset - 1);

                using (var client = CreateClient())
                using (var response = await client.SendAsync(requestMessage, token).ConfigureAwait(false))
                {
                    rightValue = await response.Content.ReadAsByteArrayAsync().WithCancellationIf(token, _settings.ForceCancelReadOnTokenCancel);
                }
            }


            // A missing or wrongly sized body, for example a full 200 response instead of the
            // requested range, gives no comparable block.
            if (rightValue == null || rightValue.Length != BufferSize)
            {
                return 0;
            }

            targetStream.Seek(startOffset - BufferSize, SeekOrigin.Begin);
            expectedValue = new byte[BufferSize];

            if (await targetStream.ReadAsync(expectedValue, 0, BufferSize, token).WithCancellationIf(token, _settings.ForceCancelReadOnTokenCancel) != BufferSize)
            {
                return 0;
            }

            for (var i = 0; i < BufferSize; ++i)
            {
                if (expectedValue[i] != rightValue[i])
                {
                    return 0;
                }
            }

            return startOffset;
        }

        private async Task<int> GetSizeUsingHeadRequest(string url, CancellationToken token)
        {
            using (var request = new HttpRequestMessage())
            {
                request.Method = HttpMethod.Head;
                request.RequestUri = new Uri(url);

                using (var httpClient = CreateClient())
                using (var resultMessage = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    // A 404 is reported as size 0 rather than an error, which PrepareItem stores
                    // as an unknown size.
                    if (resultMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return 0;
                    }
                    resultMessage.EnsureSuccessStatusCode();

                    // A missing Content-Length gives 0, and the long is cast down to int.
                    return (int) resultMessage.Content.Headers.ContentLength.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Timeout and headers are applied to every client the factory returns, and each caller
        /// disposes that client after a single request.
        /// </summary>
        private HttpClient CreateClient()
        {
            var client = _getClient();
            client.Timeout = _settings.HttpTimeout;
            // Prevents an "Expect: 100-continue" header from being added to requests.
            client.DefaultRequestHeaders.ExpectContinue = false;
            return client;
        }
    }
}
