/*
 * Loads a TResult in the background, from a stream the caller passes in or from a string link
 * fetched by a loader that the injected factory creates, and reports the outcome through
 * ProcessingFinished. Both Load overloads first take a fresh timeout token from
 * GetCancellationToken, which cancels the previous load's source, and then run ProcessInputStream
 * on a long-running task. ProcessInputStream copies the stream into a byte array, passes a
 * read-only copy to the subclass's CreateResult and turns each outcome into a LoadingResultStatus.
 * One lock guards the current token source that Load, Cancel and Dispose share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Utils;

using Uri = System.String;

namespace Evtero.Scene.Components.AsyncLoader
{
    public abstract class AsyncLoaderComponent<TResult> : Disposable
    {
        /// <summary>
        /// Raised on the worker task's thread, so handlers that touch thread-bound state must
        /// marshal the call themselves.
        /// </summary>
        public event Action<LoadingResult<TResult>> ProcessingFinished;

        private readonly object _locker = new object();

        private readonly IAsyncLoaderFactory _asyncLoaderFactory;

        private CancellationTokenSource _cancellationTokenSource;

        private Stopwatch _diagnosticStopWatch;

        /// <summary>
        /// Milliseconds, so 10000 is 10 s; static and shared by all loaders, read each time a load
        /// starts.
        /// </summary>
        public static int Timeout = 10000;

        protected AsyncLoaderComponent(
            IAsyncLoaderFactory asyncLoaderFactory)
        {
            _asyncLoaderFactory = asyncLoaderFactory;
        }

        /// <summary>
        /// Returns at once and never disposes inputStream, so the caller must keep it open until
        /// the event fires.
        /// </summary>
        public void Load(Stream inputStream)
        {
            GetCancellationToken(out var cancellationToken);

            // The task itself gets CancellationToken.None so it always starts and reports a
            // status; cancellation is seen only while reading bytes.
            Task.Factory.StartNew(
                () => ProcessInputStream(inputStream, ref cancellationToken),
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        public void Load(Uri link)
        {
            GetCancellationToken(out var cancellationToken);

            Task.Factory.StartNew(async () =>
                {
                    // A new loader for each call, disposed when the lambda ends.
                    using var asyncLoader = _asyncLoaderFactory.Create();

                    Stream stream;

                    try
                    {
                        stream = await asyncLoader.LoadAsync(link);
                    }
                    catch
                    {
                        // Any failure fetching the stream ends this load as StreamError without
                        // calling ProcessInputStream.
                        RaisedProcessingFinished(default, LoadingResultStatus.StreamError);
                        return;
                    }

                    using (stream)
                    {
                        ProcessInputStream(stream, ref cancellationToken);
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Only the most recent load's source can still be cancelled; if no load has started,
        /// nothing happens.
        /// </summary>
        public void Cancel()
        {
            lock (_locker)
            {
                _cancellationTokenSource?.Cancel();
            }
        }

        private void ProcessInputStream(Stream inputStream, ref CancellationToken cancellationToken)
        {
            if (inputStream != null
                && inputStream.CanRead)
            {
                var loaded = false;
                TResult result = default;

                try
                {
                    // A null array is reported as Canceled; the token is cancelled by Cancel, by a
                    // newer Load, or when Timeout runs out.
                    var streamBytes = inputStream.ToByteArray(ref cancellationToken);

                    if (streamBytes == null)
                    {
                        RaisedProcessingFinished(default, LoadingResultStatus.Canceled);
                    }
                    else if (streamBytes.Length == 0)
                    {
                        RaisedProcessingFinished(default, LoadingResultStatus.StreamEmpty);
                    }
                    else
                    {
                        // CreateResult gets a seekable stream at position zero, whatever the input
                        // stream supports.
                        using var memoryStream = new MemoryStream(streamBytes, writable: false);

                        try
                        {
                            result = CreateResult(memoryStream);
                            loaded = true;
                        }
                        catch
                        {
                            // The inner catch keeps decode failures apart from the StreamError of
                            // a failed read.
                            RaisedProcessingFinished(default, LoadingResultStatus.CannotCreateResult);
                        }
                    }
                }
                catch
                {
                    RaisedProcessingFinished(default, LoadingResultStatus.StreamError);
                }

                // Raised outside the try, so an exception from a Loaded handler is not reported as
                // StreamError.
                if (loaded)
                {
                    RaisedProcessingFinished(result, LoadingResultStatus.Loaded);
                }
            }
            else
            {
                RaisedProcessingFinished(default, LoadingResultStatus.StreamNullOrNotReadable);
            }
        }

        /// <summary>
        /// The timeout starts here, when the source is created; the old source is cancelled before
        /// being replaced, so a superseded load sees cancellation.
        /// </summary>
        private void GetCancellationToken(out CancellationToken cancellationToken)
        {
            var cancellationTokenSource = new CancellationTokenSource(Timeout);
            cancellationToken = cancellationTokenSource.Token;

            lock (_locker)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = cancellationTokenSource;
            }
        }

        private void RaisedProcessingFinished(TResult result, LoadingResultStatus loadingStatus)
        {
            var loadingResult = new LoadingResult<TResult>(result, loadingStatus);
            ProcessingFinished?.Invoke(loadingResult);
        }

        /// <summary>
        /// Runs on the worker thread; any exception is reported as CannotCreateResult.
        /// </summary>
        protected abstract TResult CreateResult(Stream stream);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_locker)
                {
                    _cancellationTokenSource?.Dispose();
                }

                // The component owns the factory and disposes it along with itself.
                _asyncLoaderFactory.Dispose();
            }
        }

        /// <summary>
        /// Calls to this are removed unless PROFILE is defined.
        /// </summary>
        [Conditional("PROFILE")]
        private void MeasureLoadingStart()
        {
            Evtero.Dev.Log.Info($"Loading has been started");
            _diagnosticStopWatch = Stopwatch.StartNew();
        }

        [Conditional("PROFILE")]
        private void MeasureLoadingFinish(LoadingResultStatus loadingStatus)
        {
            // Reads the stopwatch that MeasureLoadingStart set, so it must run after that call.
            Evtero.Dev.Log.Info($"Loading has been finished in {_diagnosticStopWatch.Elapsed.Seconds}.{_diagnosticStopWatch.Elapsed.Milliseconds} sec with status {loadingStatus.ToString()}");
        }
    }
}
