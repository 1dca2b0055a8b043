/*
 * Watches the main thread from a thread of its own. Each round, it posts a callback that stamps
 * the time onto the main looper, waits TimeToWait, and then checks whether the stamp is newer than
 * the round's start. A stale stamp means the main thread is frozen, and AppNotResponding is raised
 * once until the thread answers again. Start must be called for watching to begin, and Dispose
 * ends the loop.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.OS;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// A thread that asks the main looper for an answer every TimeToWait; when the answer has not
    /// come by the next turn, the main thread is frozen and AppNotResponding is raised, once a
    /// freeze.
    /// </summary>
    internal sealed class AndroidAnrWatchDog : IDisposable
    {
        private readonly TimeSpan _timeToWait;
        private readonly ILobbyV2Checker _lobbyV2Checker;
        private readonly Handler _mainHandler = new Handler(Looper.MainLooper);
        private readonly Thread _thread;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>
        /// The main thread's callback writes this and the watcher thread reads it, so both sides
        /// use Interlocked. It starts at construction time.
        /// </summary>
        private long _lastResponseTicks = DateTime.UtcNow.Ticks;
        private int _ordinalNumber;

        public event Action<AndroidAnrModel> AppNotResponding;

        /// <summary>
        /// No freeze is reported while a debugger holds the program.
        /// </summary>
        public bool SkipANRsDuringDebugging { get; set; }

        public AndroidAnrWatchDog(TimeSpan timeToWait, bool useDaemonThread, ILobbyV2Checker lobbyV2Checker)
        {
            _timeToWait = timeToWait;
            _lobbyV2Checker = lobbyV2Checker;
            _thread = new Thread(Watch) { IsBackground = useDaemonThread, Name = "ANR watchdog" };
        }

        public void Start() => _thread.Start();

        private void Watch()
        {
            var reported = false;
            while (!_stop.IsCancellationRequested)
            {
                var asked = DateTime.UtcNow.Ticks;
                _mainHandler.Post(() => Interlocked.Exchange(ref _lastResponseTicks, DateTime.UtcNow.Ticks));
                // WaitOne returns true only when Dispose cancels the token. That wakes the thread
                // and ends it at once, without waiting out the full interval.
                if (_stop.Token.WaitHandle.WaitOne(_timeToWait))
                {
                    return;
                }

                var lastResponse = Interlocked.Read(ref _lastResponseTicks);
                // A stamp at or after the round's start means the main thread answered within the
                // wait. Clearing reported lets the next freeze be reported.
                if (lastResponse >= asked)
                {
                    reported = false;
                    continue;
                }

                if (reported || (SkipANRsDuringDebugging && Debugger.IsAttached))
                {
                    continue;
                }

                reported = true;
                // _ordinalNumber counts only the freezes this instance reports, so the first is 1.
                // A freeze skipped under a debugger gets no number.
                AppNotResponding?.Invoke(new AndroidAnrModel
                {
                    OrdinalNumber = ++_ordinalNumber,
                    OccuredTime = DateTime.UtcNow,
                    LastResponseTime = new DateTime(lastResponse, DateTimeKind.Utc),
                    LobbyV2Enabled = _lobbyV2Checker?.IsLobbyV2Enabled() ?? false
                });
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
        }
    }
}
