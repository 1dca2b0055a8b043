/*
 * Downloads the resources of one bundle at a time that are not yet downloaded, and tracks the
 * running download as a cancellable job. Download looks the bundle up in the repository, records a
 * Job as the active one and runs DownloadBundle. DownloadBundle makes a preparation pass and then
 * a download pass over the resources, building each per-resource call from async wrappers that
 * raise lifecycle hooks, retry when verification fails and turn IO errors into a low-disk-space
 * error. Cancel swaps the active job out and trips its token, and Download turns exceptions raised
 * while downloading into a DownloadResult. Virtual On* hooks let subclasses observe bundle and
 * resource events.
 */
namespace RemoteResources
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using XLog;

    public class RemoteResourceDownloader<TBundleId, TResource> 
        where TBundleId : IEquatable<TBundleId>
        where TResource : IDownloadable, IDownloadable<TBundleId>, ICanClone<TResource>
    {
        /// <summary>
        /// Pairs a bundle with its own CancellationTokenSource, so each Download call gets a token
        /// that only cancelling that job can trip.
        /// </summary>
        public class Job
        {
            private readonly CancellationTokenSource _cts;

            public readonly RemoteResourceBundle<TBundleId, TResource> Bundle;
            private bool _isCanceled;

            public Job(RemoteResourceBundle<TBundleId, TResource> bundle)
            {
                Bundle = bundle;
                _cts = new CancellationTokenSource();
            }

            public CancellationToken Token => _cts.Token;

            public bool IsCanceled => _isCanceled;
            private bool _isForciblyCanceled;
            public bool IsForciblyCanceled { get { return _isForciblyCanceled; } set { _isForciblyCanceled = value; } }
            /// <summary>
            /// Both flags are set before the token is signalled, so code reacting to the
            /// cancellation, such as the catch blocks in Download, reads the final
            /// IsForciblyCanceled value. Passing false lets every registered callback run even if
            /// one throws; their exceptions are then reported together as an AggregateException.
            /// </summary>
            public void Cancel(bool forciblyCancelled)
            {
                _isForciblyCanceled = forciblyCancelled;
                _isCanceled = true;
                _cts.Cancel(false);
            }
        }

        private static readonly Logger Log = LogManager.Default.GetLogger("RemoteResourceDownloader");

        private readonly RemoteResourceDownloaderSettings _downloaderSettings;
        private readonly DownloadWorker _worker;
        private readonly RemoteResourceBundleRepository<TBundleId, TResource> _bundleRepository;
        private readonly IRemoteResourceStorage _storage;
        private readonly IRemoteResourceSettings<TBundleId, TResource> _settings;
        private readonly ProgressReporter<TBundleId> _progressReporter;
        private readonly IRemoteResourceVerifier _verifier;
        /// <summary>
        /// Download and Cancel write this without a lock, so readers copy it into a local first; a
        /// concurrent Cancel that nulls the field then cannot cause a null dereference between the
        /// check and the use.
        /// </summary>
        private Job _activeJob;

        public RemoteResourceDownloader(RemoteResourceDownloaderSettings downloaderSettings
            , DownloadWorker worker
            , RemoteResourceBundleRepository<TBundleId, TResource> bundleRepository
            , IRemoteResourceStorage storage
            , IRemoteResourceSettings<TBundleId, TResource> settings
            , ProgressReporter<TBundleId> progressReporter
            , IRemoteResourceVerifier verifier)
        {
            _downloaderSettings = downloaderSettings;
            _worker = worker;
            _bundleRepository = bundleRepository;
            _settings = settings;
            _storage = storage;
            _progressReporter = progressReporter;
            _verifier = verifier;
        }

        /// <summary>
        /// Returns null both when nothing is running and when the job was cancelled, even if its
        /// Download call has not unwound yet.
        /// </summary>
        public RemoteResourceBundle<TBundleId, TResource> ActiveDownload
        {
            get
            {
                var activeJob = _activeJob;
                return activeJob != null && !activeJob.IsCanceled 
                    ? activeJob.Bundle 
                    : null;
            }
        }

        public bool IsActiveDownload(TBundleId bundleId)
        {
            var activeJob = _activeJob;
            return activeJob != null && !activeJob.IsCanceled && activeJob.Bundle.Id.Equals(bundleId);
        }
        
        /// <summary>
        /// Cancellation and download errors come back as a DownloadResult rather than an exception,
        /// but the repository lookup and OnBundleDownloadStarted run before the try, so their
        /// exceptions reach the caller.
        /// </summary>
        public async Task<DownloadResult> Download(TBundleId bundleId)
        {
            var bundle = _bundleRepository.Get<RemoteResourceBundle<TBundleId, TResource>>(bundleId);
            OnBundleDownloadStarted(bundle);
            var job = new Job(bundle);
            var token = job.Token;
            try
            {
                // Assigning a new job replaces any earlier one without cancelling it, and the
                // earlier call's finally leaves this newer job in place because CompareExchange
                // only clears a matching reference.
                _activeJob = job;
                await DownloadBundle(bundle, token);
                OnBundleDownloadFinished(bundle);
            }
            catch (OperationCanceledException)
            {
                // An OperationCanceledException whose token was not cancelled did not come from
                // Cancel, so it is reported as a failure rather than a cancellation.
                if (token.IsCancellationRequested)
                {
                    Log.Info($"Bundle[Id = {bundleId}] download was cancelled");
                    OnBundleDownloadCanceled(bundle);
                    return new DownloadResult
                    {
                        IsSuccess = false,
                        IsCanceled = true,
                        IsForciblyCanceled = job.IsForciblyCanceled
                    };
                }
                var error = $"Bundle[Id = {bundleId}] download was canceled internally. Probably http timeout.";
                Log.Warn(error);
                var exception = new RemoteResourceException(error);
                OnBundleDownloadFailed(bundle, exception);
                return new DownloadResult
                {
                    IsSuccess = false,
                    Error = exception
                };
            }
            catch (WebException) when (token.IsCancellationRequested)
            {
                // A WebException thrown after Cancel counts as a cancellation; this path returns
                // the cancelled result without logging or calling OnBundleDownloadCanceled.
                return new DownloadResult
                {
                    IsSuccess = false,
                    IsCanceled = true,
                    IsForciblyCanceled = job.IsForciblyCanceled
                };
            }
            catch (Exception e)
            {
                // Any other exception also counts as a cancellation once the token was tripped, so
                // an abort that surfaces as another exception type still reports IsCanceled.
                if (token.IsCancellationRequested)
                {
                    Log.Info($"Bundle[Id = {bundleId}] download was cancelled with exception.", e);
                    OnBundleDownloadCanceled(bundle);
                    return new DownloadResult
                    {
                        IsSuccess = false,
                        IsCanceled = true,
                        IsForciblyCanceled = job.IsForciblyCanceled
                    };
                }
                Log.Error($"Bundle[Id = {bundleId}] download failed", e);
                OnBundleDownloadFailed(bundle, e);
                return new DownloadResult
                {
                    IsSuccess = false,
                    Error = e
                };
            }
            finally
            {
                // Cleared on every exit path, including returns from the catch blocks, when it still holds this job.
                Interlocked.CompareExchange(ref _activeJob, null, job);
            }
            
            // Reached only when DownloadBundle completed. Success still needs every resource to
            // report IsDownloaded, and an empty bundle yields true because All over no elements is
            // true.
            return new DownloadResult
            {
                IsSuccess = bundle.Resources.All(p=>p.IsDownloaded)
            };
        }
        
        public void Pause()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// The field is cleared before the job is cancelled, so ActiveDownload and IsActiveDownload
        /// stop reporting it at once. With no active job the call does nothing, and a second call
        /// finds null and returns.
        /// </summary>
        public void Cancel(bool forciblyCancelled = false)
        {
            var activeJob = _activeJob;
            if (activeJob == null) return;
            _activeJob = null;
            Log.Info($"Bundle[Id = {activeJob.Bundle.Id}] cancelling active job");
            activeJob.Cancel(forciblyCancelled);
        }

        protected virtual void OnBundleDownloadStarted(RemoteResourceBundle<TBundleId, TResource> bundle)
        {
            Log.Trace($"Bundle[Id = {bundle.Id}] download started");
        }

        protected virtual void OnBundleDownloadFinished(RemoteResourceBundle<TBundleId, TResource> bundle)
        {
            Log.Trace($"Bundle[Id = {bundle.Id}] download finished");
        }

        protected virtual void OnBundleDownloadCanceled(RemoteResourceBundle<TBundleId, TResource> bundle)
        {
            Log.Trace($"Bundle[Id = {bundle.Id}] download canceled");
        }

        protected virtual void OnBundleDownloadFailed(RemoteResourceBundle<TBundleId, TResource> bundle, Exception e)
        {
            Log.Warn($"Bundle[Id = {bundle.Id}] download failed", e);
        }
        
        protected virtual void OnResourceDownloadStarted(TResource resource)
        {
            Log.Trace($"Bundle[Id = {resource.BundleId}] resource download started, Url = {resource.Url}");
        }

        protected virtual void OnResourceDownloadFinished(TResource resource)
        {
            Log.Trace($"Bundle[Id = {resource.BundleId}] resource download finished, Url = {resource.Url}");
        }

        protected virtual void OnResourceDownloadCanceled(TResource resource)
        {
            Log.Trace($"Bundle[Id = {resource.BundleId}] resource download canceled, Url = {resource.Url}");
        }

        protected virtual void OnResourceDownloadFailed(TResource resource, Exception e)
        {
            Log.Warn($"Bundle[Id = {resource.BundleId}] resource download failed, Url = {resource.Url}", e);
        }

        private async Task DownloadBundle(RemoteResourceBundle<TBundleId, TResource> bundle, CancellationToken token)
        {
            _progressReporter.SetActiveProgress(bundle);
            // Where runs lazily during iteration, so each resource's IsDownloaded is checked when
            // the loop reaches it.
            foreach (var source in bundle.Resources.Where(p => !p.IsDownloaded))
            {
                // Each function passed to Wrap receives the function it decorates as its last
                // parameter.
                await new AsyncFunc<TResource, CancellationToken>(source, token, PrepareItem)
                    .Wrap(HandleLowDiskSpace)
                    .Invoke();
            }
            // This second pass filters again, so resources that report IsDownloaded after
            // preparation are skipped. An exception from any resource ends the loop and reaches
            // Download's catch blocks, and later resources are left untouched.
            foreach (var source in bundle.Resources.Where(p => !p.IsDownloaded))
            {
                await new AsyncFunc<TResource, CancellationToken>(source, token, DownloadItem)
                    .Wrap(HandleLowDiskSpace)
                    .Wrap(RetryIfZipInvalid)
                    .Wrap(ReportLifecycle)
                    .Invoke();
            }
        }

        private async Task PrepareItem(TResource source, CancellationToken token)
        {
            // The stream is opened for each call and disposed when the worker's task completes or
            // fails.
            using (var destination = _storage.OpenReadWrite(source.FileName))
            {
                await _worker.PrepareItem(source, destination, token);
            }
        }

        private async Task DownloadItem(TResource source, CancellationToken token)
        {
            using (var destination = _storage.OpenReadWrite(source.FileName))
            {
                await _worker.Download(source, destination, _progressReporter, token);
            }
        }

        /// <summary>
        /// The token check before the download means a cancel that arrived between resources still
        /// raises the started and canceled hooks for the next resource.
        /// </summary>
        private async Task ReportLifecycle(TResource remoteResource, CancellationToken token, Func<TResource, CancellationToken, Task> download)
        {
            OnResourceDownloadStarted(remoteResource);
            try
            {
                token.ThrowIfCancellationRequested();
                await download(remoteResource, token);
                OnResourceDownloadFinished(remoteResource);
            }
            catch (OperationCanceledException)
            {
                // The same token test as in Download separates a call to Cancel from an internal
                // cancellation such as a timeout. Either way the original exception is rethrown,
                // so Download classifies it as well.
                if (token.IsCancellationRequested)
                {
                    OnResourceDownloadCanceled(remoteResource);
                }
                else
                {
                    var error = $"Bundle[Id = {remoteResource.BundleId}] Download was canceled internally. Probably http timeout.";
                    var exception = new RemoteResourceException(error);
                    OnResourceDownloadFailed(remoteResource, exception);
                }
                throw;
            }
            catch (WebException e) when (token.IsCancellationRequested)
            {
                // No resource hook is called on this path; the WebException is only logged and
                // rethrown.
                Log.Info($"It was WebException. Status = {e.Status}. Description = {e.Message}");
                Log.Info($"Bundle[Id = {remoteResource.BundleId}] download canceled.", e);
                throw;
            }
            catch (Exception e)
            {
                OnResourceDownloadFailed(remoteResource, e);
                throw;
            }
        }

        /// <summary>
        /// Calls download until ValidateZip accepts the file, at most
        /// NumberOfConsequentDownloadRetries times but always at least once. With a setting of 3
        /// and every check failing, the attempts leave i at 1, 2 and 3, the loop stops at 3 and the
        /// retry-count exception is thrown. With 0 or less, a single attempt is made.
        /// </summary>
        private async Task RetryIfZipInvalid(TResource remoteResource, CancellationToken token, Func<TResource, CancellationToken, Task> download)
        {
            try
            {
                bool isValid;
                int i = 0;
                do
                {
                    token.ThrowIfCancellationRequested();
                    await download(remoteResource, token);
                    isValid = ValidateZip(remoteResource);
                    if(isValid)break;
                    i++;
                } while (i < _downloaderSettings.NumberOfConsequentDownloadRetries);
                if (!isValid)
                {
                    throw new RemoteResourceException($"Max download retry count exceeded.");
                }
                _settings.Update(remoteResource);
            }
            catch (System.IO.IOException)
            {
                // An IOException passes through without updating settings, so the outer
                // HandleLowDiskSpace can inspect it.
                throw;
            }
            catch (Exception)
            {
                // Every other failure, including the retry-count exception, verification errors
                // and cancellation, still hands the resource to _settings.Update before being
                // rethrown.
                _settings.Update(remoteResource);
                throw;
            }
        }

        private async Task HandleLowDiskSpace(TResource remoteResource, CancellationToken token, Func<TResource, CancellationToken, Task> funcOfTask)
        {
            try
            {
                await funcOfTask(remoteResource, token);
            }
            catch (System.IO.IOException e)
            {
                // Only when free space is below the resource's Size is the error replaced by a
                // low-disk-space exception that carries the original as its inner exception;
                // otherwise the original IOException is rethrown unchanged.
                var free = _storage.GetAvailableSpace();
                if (free < remoteResource.Size)
                {
                    throw new RemoteResourceLowDiskSpaceException("There is not enough space on the disk.", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns false without verifying when the resource does not report IsDownloaded, and
        /// RetryIfZipInvalid counts that as a failed attempt.
        /// </summary>
        private bool ValidateZip(TResource remoteResource)
        {
            var isValid = false;
            if (remoteResource.IsDownloaded)
            {
                isValid = _verifier.Verify(remoteResource);
                if(!isValid)
                {
                    // Resetting Offset to zero and deleting the file means the next attempt starts
                    // with no leftover file.
                    remoteResource.Offset = 0;
                    _storage.DeleteFile(remoteResource.FileName);
                    // When this setting is on, the exception leaves the retry loop at once, so no
                    // further attempts are made.
                    if (_downloaderSettings.ThrowOnResourceVerifyError)
                    {
                        throw new RemoteResourceInvalidException($"Zip validation failed for '{remoteResource.FileName}'.");
                    }
                }
            }
            return isValid;
        }

    }
}
