/*
 * Tracks each bundle's download state and the share of it already stored, behind one lock.
 * SetActiveProgress picks the bundle that Report measures. Each Report then recomputes that share
 * and records it. SetState stores Progress, Done or Delayed per bundle, apart from the shares.
 * Report records nothing until SetActiveProgress has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteResources
{
    public interface IProgressReporter
    {
        /// <summary>
        /// Called as bytes of the active download are stored.
        /// </summary>
        void Report();
    }

    public enum ProgressState
    {
        Progress,
        Done,
        Delayed
    }

    /// <summary>
    /// Keeps each bundle's state and the stored share, 0 to 1, of the bundle being downloaded.
    /// </summary>
    public class ProgressReporter<TBundleId> : IProgressReporter
    {
        /// <summary>
        /// The _progress dictionary also serves as the lock for both dictionaries and for the
        /// active fields.
        /// </summary>
        private readonly Dictionary<TBundleId, ProgressState> _states = new Dictionary<TBundleId, ProgressState>();
        private readonly Dictionary<TBundleId, float> _progress = new Dictionary<TBundleId, float>();
        private TBundleId _activeId;
        private Func<float> _activeProgress;

        public void SetActiveProgress<TResource>(RemoteResourceBundle<TBundleId, TResource> bundle) where TResource : IDownloadable
        {
            lock (_progress)
            {
                _activeId = bundle.Id;
                // Sizes and offsets are summed as long so the totals cannot overflow int. Sizes
                // 100 and 300 with offsets 100 and 50 give 150 / 400 = 0.375; with no size known
                // the share is 0.
                _activeProgress = () =>
                {
                    var size = bundle.Resources.Sum(r => (long)r.Size);
                    return size > 0 ? (float)bundle.Resources.Sum(r => (long)r.Offset) / size : 0f;
                };
            }
        }

        public void Report()
        {
            lock (_progress)
            {
                if (_activeProgress != null)
                {
                    // Only the active bundle's entry is overwritten; other bundles keep their last
                    // value.
                    _progress[_activeId] = _activeProgress();
                }
            }
        }

        public void SetState(TBundleId bundleId, ProgressState state)
        {
            lock (_progress)
            {
                _states[bundleId] = state;
            }
        }

        public void SetState(IEnumerable<TBundleId> bundleIds, ProgressState state)
        {
            // Each id takes the lock on its own, so another thread can see only part of the ids
            // updated.
            foreach (var bundleId in bundleIds)
            {
                SetState(bundleId, state);
            }
        }

        public ProgressState? GetState(TBundleId bundleId)
        {
            lock (_progress)
            {
                // Null means no state was ever set, as distinct from Progress, which is the zero
                // value.
                return _states.TryGetValue(bundleId, out var state) ? state : null;
            }
        }

        public float GetProgress(TBundleId bundleId)
        {
            lock (_progress)
            {
                return _progress.TryGetValue(bundleId, out var progress) ? progress : 0f;
            }
        }
    }
}
