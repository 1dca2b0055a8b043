/*
 * Tracks whether a peer is alive. Start launches a background loop that wakes every checkDelay and
 * ends once no Beat has arrived within threshold; it then sets the lost flag and raises Lost. Beat
 * refreshes the timestamp, and if the lost flag is set it clears the flag and raises Restored.
 * Stop cancels the pending delay so the loop exits without raising Lost, and it resets the flags
 * so Start may be called again. Only the timestamp is guarded by the lock; the flags and token
 * source are plain fields.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Extensions;
using Nucleus.Logging;

namespace Nucleus.Protocols
{
    internal class Heartbeat
    {
        private static readonly Logger     Log = LogManager.GetLogger("Heartbeat");
        private readonly        object     _lockBeatTime = new object();
        private readonly        string     _key;
        private readonly        LogContext _logContext;
        private readonly        TimeSpan   _threshold;
        private readonly        TimeSpan   _checkDelay;

        private DateTime                _lastBeatTime;
        private CancellationTokenSource _cts;
        private bool                    _isStarted;

        /// <summary>
        ///     Event occurs when peer`s heartbeat is lost
        /// </summary>
        public event Action Lost = () => { };

        /// <summary>
        ///     Event occurs when peer`s heartbeat is restored
        /// </summary>
        public event Action Restored = () => { };

        private bool _lost;

        public Heartbeat(TimeSpan threshold, TimeSpan checkDelay, string key, LogContext logContext)
        {
            _threshold = threshold;
            _checkDelay = checkDelay;
            _key = key;
            _logContext = logContext;
        }

        public void Start()
        {
            if (_isStarted)
                throw new InvalidOperationException("Heartbeat already started");
            _isStarted = true;
            // The loop is not awaited, so Start returns at once. After Lost fires, _isStarted is
            // false again, which allows a new Start.
            AwaitingLoop().AvoidUnobserved(_logContext);
        }

        private async Task AwaitingLoop()
        {
            // The delay uses this local source, so the loop keeps its own token even after Stop or
            // a later run replaces _cts.
            var cts = new CancellationTokenSource();
            _cts = cts;
            // The timestamp is reset at the start of each run to give the peer a full threshold.
            // Without this, a stale beat from an earlier run could end the loop on the first
            // check.
            UpdateLastBeatTime();
            // The check runs only after each delay. For example, with a threshold of 10s and a
            // checkDelay of 2s, a peer that stops beating is reported lost between 10 and 12
            // seconds after its last beat.
            while (IsAlive())
            {
                try
                {
                    await Task.Delay(_checkDelay, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Log.Info(_logContext, $"{_key} -> Canceled");
                    return;
                }
            }

            // Setting the flag lets the next Beat raise Restored.
            _lost       = true;
            _isStarted  = false;
            _cts        = null;
            Log.Info(_logContext, $"{_key} -> Lost, {_threshold.TotalMilliseconds}ms passed");
            Lost.Invoke();
        }

        public void Stop()
        {
            var cts = _cts;
            _cts = null;
            cts?.Cancel();
            // Clearing the flag means a Beat after Stop does not raise Restored.
            _lost = false;
            _isStarted = false;
        }

        /// <summary>
        ///     Confirm, that peer is still alive
        /// </summary>
        public void Beat()
        {
            UpdateLastBeatTime();
            if (_lost)
            {
                _lost = false;
                Restored.Invoke();
            }
        }

        private void UpdateLastBeatTime()
        {
            lock (_lockBeatTime)
                _lastBeatTime = DateTime.UtcNow;
        }

        private bool IsAlive()
        {
            lock (_lockBeatTime)
                return DateTime.UtcNow - _lastBeatTime < _threshold;
        }
    }
}
