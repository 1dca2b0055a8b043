/*
 * Schedules bundle downloads one at a time through a priority queue, holding back or cancelling
 * bundles according to the current DownloadMode. Callers add bundles with Enqueue or
 * EnqueueNonPriority. A TaskRepeater repeatedly runs DownloadResources, which dequeues one item,
 * hands it to the downloader and reports the outcome through the events and the progress reporter.
 * Bundles that the mode does not allow move into a separate delayed list. SwitchDownloadMode moves
 * items between the queue and that list, or cancels them, as the settings dictate. The queue, the
 * delayed list, the allow list and the priority counters are shared by the public methods and by
 * each DownloadResources pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;

// ReSharper disable InconsistentlySynchronizedField

namespace RemoteResources
{
    public class RemoteResourceDownloadQueue<TBundleId, TResource> : IDisposable
        where TBundleId : IEquatable<TBundleId>
        where TResource : RemoteResource<TBundleId>, IDownloadable<TBundleId>, ICanClone<TResource>
    {
        private static readonly XLog.Logger Log = LogManager.Default.GetLogger("RemoteResourceDownloadQueue");

        private readonly RemoteResourceDownloadQueueSettings _queueSettings;
        private readonly RemoteResourceDownloader<TBundleId, TResource> _downloader;
        private readonly ProgressReporter<TBundleId> _progressReporter;
        private readonly TaskRepeater _taskRepeater;
        /// <summary>
        /// Holds the token source of the back-off wait in SafeDelay while that wait runs, and is
        /// null otherwise, so CancelDelay can end the wait early.
        /// </summary>
        private CancellationTokenSource _delayCts;
        /// <summary>
        /// Items waiting to download, ordered by Priority through the comparison given in the
        /// constructor; each DownloadResources pass takes at most one.
        /// </summary>
        private readonly PriorityQueue<Prioritizable<TBundleId>> _downloadQueue;
        /// <summary>
        /// Bundles held back by Limited or Restricted mode; they stay outside the queue until
        /// PioritizeDelayed or a mode switch puts them back.
        /// </summary>
        private readonly List<Prioritizable<TBundleId>> _delayedItems;
        /// <summary>
        /// Ids exempt from Limited mode; an id is removed after its successful download, so one
        /// exemption covers one download.
        /// </summary>
        private readonly List<TBundleId> _allowedInLimitedModeBundleIds;
        /// <summary>
        /// Both counters start at 0. Enqueue takes _maxPriority and then raises it;
        /// EnqueueNonPriority takes _minPriority and then lowers it. For example, two Enqueue calls
        /// give 0 and 1, while two EnqueueNonPriority calls give 0 and -1, so the two kinds move
        /// apart and only the first of each can tie.
        /// </summary>
        private int _maxPriority;
        private int _minPriority;
        private DownloadMode _downloadMode = DownloadMode.Unlimited;

        /// <summary>
        ///     Called when bundle download is starting.
        /// </summary>
        public event Action<TBundleId> DownloadStarting = delegate { };

        /// <summary>
        ///     Called when bundle download is completed.
        /// </summary>
        public event Action<TBundleId> Downloaded = delegate { };

        /// <summary>
        ///     Called when bundle download is cancelled.
        /// </summary>
        public event Action<TBundleId> DownloadCanceled = delegate { };

        /// <summary>
        ///     Called when bundle download is postponed and the bundle is put back into the queue.
        /// </summary>
        public event Action<TBundleId> DownloadPostponed = delegate { };

        /// <summary>
        ///     Called when bundle downloading is failed with some error.
        /// </summary>
        public event Action<TBundleId, RemoteResourceException> DownloadFailed = delegate { };

        /// <summary>
        ///     Called when download mode became RESTRICTED while a bundle was being downloaded.
        /// </summary>
        public event Action<TBundleId> RestrictedModeEntered = delegate { };

        public RemoteResourceDownloadQueue(
            RemoteResourceDownloadQueueSettings queueSettings,
            RemoteResourceDownloader<TBundleId, TResource> downloader,
            ProgressReporter<TBundleId> progressReporter,
            ThreadWithContext threadWithContext)
        {
            _queueSettings = queueSettings;
            _downloader = downloader;
            _progressReporter = progressReporter;
            // The repeater is given DownloadResources as its work; Start and Stop wake and sleep
            // it rather than calling DownloadResources directly.
            _taskRepeater = new TaskRepeater(DownloadResources, threadWithContext);

            _downloadQueue = new PriorityQueue<Prioritizable<TBundleId>>((a, b) => a.Priority.CompareTo(b.Priority));
            _delayedItems = new List<Prioritizable<TBundleId>>();
            _allowedInLimitedModeBundleIds = new List<TBundleId>();
        }

        public void Dispose()
        {
            Stop();
            // Stop sleeps the repeater and cancels the active download, then any back-off wait is
            // ended, and only then is the repeater disposed.
            CancelDelay();
            _taskRepeater.Dispose();
        }

        /// <summary>
        /// Items and IsInQueue scan only the queue; a bundle in _delayedItems or one being
        /// downloaded is not in it.
        /// </summary>
        public IEnumerable<TBundleId> Items => _downloadQueue.Select(i => i.Id);
        public DownloadMode DownloadMode => _downloadMode;

        public bool IsDelayed(TBundleId bundleId)
        {
            return _delayedItems.Any(i => i.Id.Equals(bundleId));
        }

        public bool IsDownloading(TBundleId bundleId)
        {
            return _downloader.IsActiveDownload(bundleId);
        }

        public bool IsInQueue(TBundleId bundleId)
        {
            return _downloadQueue.Any(i => i.Id.Equals(bundleId));
        }

        private void Start()
        {
            Log.Debug("Start");
            // Waking is skipped for an empty queue; if the repeater does run with an empty queue,
            // DownloadResources puts it back to sleep.
            if (_downloadQueue.Count > 0)
                _taskRepeater.WakeUp();
        }

        private void Stop()
        {
            Log.Debug("Stop");
            _taskRepeater.Sleep();

            // Only CancelDownload passes true to Cancel; every other call in this class passes
            // false.
            _downloader.Cancel(false);
        }

        public void Enqueue(TBundleId bundleId)
        {
            // Neither duplicates nor the download mode are checked here; DownloadResources checks
            // the mode when it dequeues the item.
            var priority = _maxPriority++;
            Log.Debug($"Bundle[Id = {bundleId}, Priority = {priority}] enqueuing");
            _downloadQueue.Enqueue(new Prioritizable<TBundleId> {Id = bundleId, Priority = priority});

            _progressReporter.SetState(bundleId, ProgressState.Progress);

            // Any other active download is cancelled so the queue can move on to the new bundle.
            // That download's non-success result is put back into the queue by DownloadResources
            // and raises DownloadPostponed, unless it was forcibly cancelled.
            if (!_downloader.IsActiveDownload(bundleId))
                _downloader.Cancel(false);

            Start();
        }

        public void EnqueueNonPriority(TBundleId bundleId)
        {
            // In unlimited mode, and for bundles already allowed in limited mode, the bundle joins
            // the queue here; all others go through DelayOrCancel.
            var priority = _minPriority--;
            Log.Debug($"Bundle[Id = {bundleId}, Priority = {priority}] enqueuing non priority");

            var item = new Prioritizable<TBundleId> {Id = bundleId, Priority = priority};

            // In Restricted mode, an id not on the allow list also goes to DelayOrCancel.
            if (_downloadMode == DownloadMode.Unlimited || _allowedInLimitedModeBundleIds.Contains(bundleId))
            {
                Log.Debug($"Bundle[Id = {bundleId}, Priority = {priority}] enqueuing as allowed in current mode");
                _downloadQueue.Enqueue(item);
                _progressReporter.SetState(bundleId, ProgressState.Progress);
            }
            else
            {
                DelayOrCancel(item);
            }

            // Start runs even when the item was delayed or cancelled, but it only wakes the
            // repeater if the queue holds something.
            Start();
        }

        public bool PrioritizeInQueue(TBundleId bundleId)
        {
            if (_downloader.IsActiveDownload(bundleId))
            {
                Log.Debug($"Bundle[Id = {bundleId}] already active download, no need to prioritize in queue");
                return true;
            }

            Log.Debug($"Bundle[Id = {bundleId}] removing from queue");
            // Removing the item and re-adding it through Enqueue gives it a fresh _maxPriority,
            // the same value a new Enqueue call would receive.
            var item = _downloadQueue.Remove(g => g.Id.Equals(bundleId));
            if (item != null)
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] removed from queue");
                Enqueue(item.Id);
                return true;
            }

            Log.Debug($"Bundle[Id = {bundleId}] not in queue");
            return false;
        }

        public bool PioritizeDelayed(TBundleId bundleId)
        {
            Log.Debug($"Bundle[Id = {bundleId}] prioritizing delayed");

            var item = _delayedItems.Find(i => i.Id.Equals(bundleId));
            // Returns true whenever the item is found, even if the mode keeps it delayed; the
            // result says whether the bundle was delayed, not whether it moved.
            if (item != null)
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] found in delayed items");

                if (CanDownloadInCurrentMode(bundleId))
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] removed from delayed items");
                    _delayedItems.Remove(item);

                    // Enqueue assigns a new _maxPriority instead of keeping the item's stored
                    // Priority.
                    Enqueue(bundleId);
                }
                else
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] not allowed in current mode, no action");
                }

                return true;
            }

            Log.Debug($"Bundle[Id = {bundleId}] not found in delayed items");
            return false;
        }

        public bool CanDownloadInCurrentMode(TBundleId bundleId)
        {
            // True in both Unlimited and Restricted modes; Restricted mode is handled separately
            // by CheckRestrictedModeOrSleeping.
            return _downloadMode != DownloadMode.Limited || _allowedInLimitedModeBundleIds.Contains(bundleId);
        }

        public void EnsureAllowedInLimitedMode(TBundleId bundleId)
        {
            if (!_allowedInLimitedModeBundleIds.Contains(bundleId))
                _allowedInLimitedModeBundleIds.Add(bundleId);
        }

        public void SwitchDownloadMode(DownloadMode downloadMode)
        {
            Log.Debug($"Switching download mode {_downloadMode} -> {downloadMode}");

            if (_downloadMode == downloadMode)
            {
                Log.Debug("Download modes are same, ignoring.");
                return;
            }

            var oldDownloadMode = _downloadMode;
            _downloadMode = downloadMode;

            if (downloadMode == DownloadMode.Unlimited)
            {
                OnSwitchedToUnlimitedMode();
            }
            else if (downloadMode == DownloadMode.Limited)
            {
                // Limited mode reached from Restricted re-queues allowed delayed items, while
                // Limited reached from Unlimited takes items out of the queue.
                if (oldDownloadMode == DownloadMode.Restricted)
                    OnSwitchedFromRestrictedToLimitedMode();
                else if (oldDownloadMode == DownloadMode.Unlimited)
                    OnSwitchedFromUnlimitedToLimitedMode();
            }
            else if (downloadMode == DownloadMode.Restricted)
            {
                OnSwitchedToRestrictedMode();
            }

            // Ends any pending SafeDelay wait, so DownloadResources returns without waiting out
            // TimeoutAfterError under the old mode.
            CancelDelay();
        }

        public void CancelDownload(TBundleId bundleId)
        {
            if (_downloader.IsActiveDownload(bundleId))
            {
                Log.Debug($"Bundle[Id = {bundleId}] cancelling active download job");
                // Start then wakes the repeater if other items are still queued.
                _downloader.Cancel(true);
                Start();
            }
            else
            {
                Log.Debug($"Bundle[Id = {bundleId}] removing from download queue");
                var item = _downloadQueue.Remove(g => g.Id.Equals(bundleId));
                if (item != null)
                {
                    Log.Debug($"Bundle[Id = {bundleId}] removed from download queue");
                    // A queued item is removed without involving the downloader, so
                    // DownloadCanceled is raised here; _delayedItems is not searched, so a delayed
                    // item stays there.
                    DownloadCanceled(item.Id);
                }
                else
                {
                    Log.Debug($"Bundle[Id = {bundleId}] not in queue");
                }
            }
        }

        /// <summary>
        /// One repeater pass takes at most one item, downloads it and reports the result. For
        /// example, with FailDownloadOnError false, a failed download goes back into the queue,
        /// raises DownloadPostponed and then waits TimeoutAfterError ms, so the item is retried on
        /// a later pass.
        /// </summary>
        private async Task DownloadResources()
        {
            if (CheckRestrictedModeOrSleeping())
                return;

            if (!_downloadQueue.TryDequeue(out var item))
            {
                Log.Debug("Download queue is empty. Going to sleep.");
                _taskRepeater.Sleep();
                return;
            }

            Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] dequeued");

            // Catches items queued before a switch to Limited mode, and items added by Enqueue,
            // which does not check the mode.
            if (!CanDownloadInCurrentMode(item.Id))
            {
                DelayOrCancel(item);
                return;
            }

            DownloadStarting(item.Id);
            var result = await _downloader.Download(item.Id);
            if (result.IsSuccess)
            {
                // The successful download uses up the exemption, so the same id needs
                // EnsureAllowedInLimitedMode again to download later in Limited mode.
                _allowedInLimitedModeBundleIds.Remove(item.Id);
                _progressReporter.SetState(item.Id, ProgressState.Done);
                Downloaded(item.Id);
            }
            else
            {
                if (result.IsForciblyCanceled)
                {
                    DownloadCanceled(item.Id);
                }
                else
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] enqueuing");
                    // A failure that was not forced goes back into the queue with its original
                    // Priority; the FailDownloadOnError branch below may take it out again.
                    _downloadQueue.Enqueue(item);
                    DownloadPostponed(item.Id);
                }
            }

            // The mode may have changed during the await. In that case
            // CheckRestrictedModeOrSleeping delays or cancels the item just re-queued, together
            // with the rest of the queue.
            if (CheckRestrictedModeOrSleeping() || _downloadMode == DownloadMode.Restricted)
                return;

            if (result.Error != null)
            {
                if (_queueSettings.FailDownloadOnError)
                {
                    // A forced cancel has already raised DownloadCanceled above and was not
                    // re-queued, so there is nothing left to undo.
                    if (result.IsForciblyCanceled)
                        return;

                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] removing from download queue");
                    // Undoes the re-enqueue above; if the item is missing, only a warning is
                    // logged.
                    if (!_downloadQueue.Remove(item))
                        Log.Warn($"Bundle[Id = {item.Id}, Priority = {item.Priority}] not in queue");

                    if (result.IsCanceled)
                    {
                        Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] cancelling");
                        DownloadCanceled(item.Id);
                    }
                    else
                    {
                        Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] download failed", result.Error);

                        // Errors of any other type are wrapped, so DownloadFailed always receives
                        // a RemoteResourceException.
                        var re = result.Error as RemoteResourceException ??
                            new RemoteResourceException("Download failed", result.Error);

                        DownloadFailed(item.Id, re);
                    }
                }
                else
                {
                    // Without FailDownloadOnError the item stays queued, and this pass pauses for
                    // TimeoutAfterError milliseconds; CancelDelay can end the pause early.
                    await SafeDelay(_queueSettings.TimeoutAfterError);
                }
            }
        }

        private bool CheckRestrictedModeOrSleeping()
        {
            // A sleeping repeater, for example after Stop, triggers the same handling as
            // Restricted mode, so queued items are delayed or cancelled even though _downloadMode
            // is unchanged.
            if (_downloadMode == DownloadMode.Restricted || _taskRepeater.IsSleeping)
            {
                Log.Debug("Triggering switch to restricted mode and going to sleep");
                OnSwitchedToRestrictedMode();
                _taskRepeater.Sleep();
                return true;
            }

            return false;
        }

        private void OnSwitchedToRestrictedMode()
        {
            // The queue is copied before it is cleared, so its items can be delayed or cancelled
            // below.
            var affectedItems = _downloadQueue.ToList();
            _downloadQueue.Clear();

            var currentDownload = _downloader.ActiveDownload;
            if (currentDownload != null)
            {
                Log.Debug($"Bundle[Id = {currentDownload.Id}] cancelling active download job");

                _downloader.Cancel(false);
                // The cancelled active download is re-added with a fresh _maxPriority, so it is
                // ordered like a new Enqueue call.
                affectedItems.Add(new Prioritizable<TBundleId> {Id = currentDownload.Id, Priority = _maxPriority++});
            }

            if (_queueSettings.CancelDownloadsInRestrictedMode)
            {
                Log.Debug("Cancelling downloads in restricted mode");
                // When cancelling, the items that were already delayed are cancelled too, which
                // leaves _delayedItems empty.
                affectedItems.AddRange(_delayedItems);
                _delayedItems.Clear();

                foreach (var item in affectedItems)
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] cancelling");
                    DownloadCanceled(item.Id);
                }
            }
            else
            {
                Log.Debug("Delaying downloads in restricted mode");
                foreach (var item in affectedItems)
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] adding to delayed items");
                    _delayedItems.Add(item);
                }
                _progressReporter.SetState(affectedItems.Select(i => i.Id), ProgressState.Delayed);
            }

            // Raised only when a download was active, and after the cancel events or Delayed
            // states have been sent.
            if (currentDownload != null)
                RestrictedModeEntered(currentDownload.Id);
        }

        private void OnSwitchedFromRestrictedToLimitedMode()
        {
            // Delayed items not on the allow list stay delayed; they leave through
            // OnSwitchedToUnlimitedMode, or through PioritizeDelayed once their id is allowed.
            var allowedItems = _delayedItems.Where(i => _allowedInLimitedModeBundleIds.Contains(i.Id)).ToList();
            if (allowedItems.Count == 0)
                return;

            foreach (var item in allowedItems)
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] removing from delayed items");
                _delayedItems.Remove(item);

                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] enqueuing");
                // Re-queued items keep their stored Priority.
                _downloadQueue.Enqueue(item);
            }

            _progressReporter.SetState(allowedItems.Select(i => i.Id), ProgressState.Progress);
            Start();
        }

        private void OnSwitchedFromUnlimitedToLimitedMode()
        {
            List<Prioritizable<TBundleId>> affectedItems;

            if (_queueSettings.CancelDownloadsInLimitedMode)
            {
                Log.Debug("Cancelling downloads in limited mode");
                // With cancellation configured, even allowed items are taken out of the queue and
                // later cancelled.
                affectedItems = _downloadQueue.ToList();
                _downloadQueue.Clear();
            }
            else
            {
                Log.Debug("Delaying downloads in limited mode");
                affectedItems = _downloadQueue.Where(i => !_allowedInLimitedModeBundleIds.Contains(i.Id)).ToList();
                foreach (var item in affectedItems)
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] removing from download queue");
                    _downloadQueue.Remove(item);
                }
            }

            var currentDownload = _downloader.ActiveDownload;
            if (currentDownload != null)
            {
                // An allowed active download keeps running unless the compat setting is on; that
                // setting cancels it and also removes its id from the allow list.
                if (_queueSettings.CancelActiveDownloadInLimitedMode &&
                    !_allowedInLimitedModeBundleIds.Contains(currentDownload.Id))
                {
                    Log.Debug($"Bundle[Id = {currentDownload.Id}] cancelling active download job");

                    _downloader.Cancel(false);
                    affectedItems.Add(new Prioritizable<TBundleId> {Id = currentDownload.Id, Priority = _maxPriority++});
                }
                else if (_queueSettings.CancelActiveDownloadInLimitedModeCompat)
                {
                    _allowedInLimitedModeBundleIds.Remove(currentDownload.Id);

                    Log.Debug($"Bundle[Id = {currentDownload.Id}] cancelling active download job and removing from allowed in limited mode");

                    _downloader.Cancel(false);
                    affectedItems.Add(new Prioritizable<TBundleId> {Id = currentDownload.Id, Priority = _maxPriority++});
                }
            }

            // When nothing is affected, the existing delayed items are left alone, even if
            // cancellation is configured.
            if (affectedItems.Count == 0)
                return;

            if (_queueSettings.CancelDownloadsInLimitedMode)
            {
                affectedItems.AddRange(_delayedItems);
                _delayedItems.Clear();

                foreach (var item in affectedItems)
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] cancelling");
                    DownloadCanceled(item.Id);
                }
            }
            else
            {
                foreach (var item in affectedItems)
                {
                    Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] adding to delayed items");
                    _delayedItems.Add(item);
                }
                _progressReporter.SetState(affectedItems.Select(i => i.Id), ProgressState.Delayed);
            }
        }

        private void OnSwitchedToUnlimitedMode()
        {
            // Every delayed item returns to the queue with its stored Priority, whatever the allow
            // list holds.
            var items = _delayedItems.ToArray();
            _delayedItems.Clear();

            if (items.Length == 0)
                return;

            foreach (var item in items)
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] enqueuing");
                _downloadQueue.Enqueue(item);
            }

            _progressReporter.SetState(items.Select(i => i.Id), ProgressState.Progress);
            Start();
        }

        private void DelayOrCancel(Prioritizable<TBundleId> item)
        {
            // Every caller's choice rests on CancelDownloadsInLimitedMode, including
            // EnqueueNonPriority when called in Restricted mode.
            if (_queueSettings.CancelDownloadsInLimitedMode)
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] cancelling download as not allowed in limited mode");
                DownloadCanceled(item.Id);
            }
            else
            {
                Log.Debug($"Bundle[Id = {item.Id}, Priority = {item.Priority}] adding to delayed items");
                _delayedItems.Add(item);
                _progressReporter.SetState(item.Id, ProgressState.Delayed);
            }
        }

        private async Task SafeDelay(int millisecondDelay)
        {
            Log.Debug($"Delaying download process after error for {millisecondDelay}ms");

            try
            {
                // The source is stored so CancelDelay can cancel it from another call.
                // Cancellation is a normal way to end the wait, so OperationCanceledException is
                // swallowed, and the finally block clears the field either way.
                _delayCts = new CancellationTokenSource();
                await Task.Delay(millisecondDelay, _delayCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _delayCts = null;
            }
        }

        private void CancelDelay()
        {
            Log.Debug("Cancelling download process delay after error");

            if (_delayCts != null)
            {
                // The field is cleared here as well as in SafeDelay's finally block, so a second
                // CancelDelay call does nothing.
                _delayCts.Cancel(false);
                _delayCts = null;
            }
        }
    }
}
