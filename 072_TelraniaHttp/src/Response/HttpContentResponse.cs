/*
 * Response whose body can be consumed once, as a stream, a string or a byte array. Each public
 * reader goes through GetContentAsync. GetContentAsync enforces the single read and refuses
 * disposed instances. It returns the type's default when there is no body, and otherwise calls a
 * subclass hook. Failures inside the hook come back wrapped in ResponseContentReadException.
 * Dispose runs the subclass cleanup once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Melretix.Threading.Tasks;

namespace Telrania.Http.Response
{
    public abstract class HttpContentResponse : HttpResponse, IDisposable
    {
        private bool _contentWasRead;
        private bool _disposed;

        public abstract bool HasContent { get; }

        protected HttpContentResponse(int statusCode, HttpRequest request, IDictionary<string, ICollection<string>> headers)
            : base(statusCode, request, headers)
        {
        }

        protected abstract Task<Stream> GetContentStreamInternalAsync();

        protected abstract Task<string> ReadContentAsStringInternalAsync();

        protected abstract Task<byte[]> ReadContentAsBytesInternalAsync();

        protected abstract void Dispose(bool disposing);

        public async Task<Stream> GetContentStreamAsync()
        {
            return await GetContentAsync(GetContentStreamInternalAsync).ConfigureAwaitSafe(false);
        }

        public async Task<string> ReadContentAsStringAsync()
        {
            return await GetContentAsync(ReadContentAsStringInternalAsync).ConfigureAwaitSafe(false);
        }

        public async Task<byte[]> ReadContentAsBytesAsync()
        {
            return await GetContentAsync(ReadContentAsBytesInternalAsync).ConfigureAwaitSafe(false);
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set only after the subclass cleanup returns.
            Dispose(true);
            _disposed = true;
        }

        private async Task<T> GetContentAsync<T>(Func<Task<T>> getFunc)
        {
            // The read flag is checked before disposal, so a second read fails with
            // InvalidOperationException even after Dispose; neither of these two errors is
            // wrapped.
            if (_contentWasRead)
                throw new InvalidOperationException("Content data has already been read.");

            if (_disposed)
                throw new ObjectDisposedException("The current instance has already been disposed.");

            // The flag is set before reading, so a read that fails still counts and cannot be
            // repeated on the same response.
            _contentWasRead = true;

            try
            {
                // Without a body the result is default, which is null for a stream, a string or an
                // array rather than an empty value.
                T content = HasContent
                    ? await getFunc().ConfigureAwaitSafe(false)
                    : default;

                return content;
            }
            catch (Exception exception)
            {
                throw new ResponseContentReadException(this, "Failed to read response content.", exception);
            }
        }
    }
}
