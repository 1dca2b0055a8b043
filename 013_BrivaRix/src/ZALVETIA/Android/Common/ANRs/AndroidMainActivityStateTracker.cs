using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// Keeps the main activity's lifecycle states as it passes through them, each with its time.
    /// </summary>
    internal class AndroidMainActivityStateTracker
    {
        private const int MaxEvents = 100;
        private readonly List<ActivityStateEvent> _events = new List<ActivityStateEvent>();
        private readonly Stopwatch _sinceStart = Stopwatch.StartNew();

        public ActivityState CurrentState { get; private set; } = ActivityState.OnCreate;

        public TimeSpan SinceAppStart => _sinceStart.Elapsed;

        public void Track(ActivityState state)
        {
            lock (_events)
            {
                CurrentState = state;
                _events.Add(new ActivityStateEvent { State = state, Time = DateTime.UtcNow });
                if (_events.Count > MaxEvents)
                {
                    _events.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The states entered since the time given, oldest first.
        /// </summary>
        public IReadOnlyList<ActivityStateEvent> GetLatestActivityStates(DateTime since)
        {
            lock (_events)
            {
                return _events.Where(e => e.Time >= since).ToList();
            }
        }
    }
}
