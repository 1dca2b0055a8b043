using System;

namespace Slots.Common.Utils
{
    /// <summary>
    /// A countdown its owner updates each frame (152's puzzle popup, 164's domino panel and map popup): it reports the
    /// time left while there is some, and its end once, when the time left reaches zero.
    /// </summary>
    public class Countdown
    {
        private readonly Func<TimeSpan> _timeLeft;
        private readonly Action<TimeSpan> _onTick;
        private readonly Action _onEnd;
        private bool _isEnded;

        public Countdown(Func<TimeSpan> timeLeft, Action<TimeSpan> onTick, Action onEnd)
        {
            _timeLeft = timeLeft;
            _onTick = onTick;
            _onEnd = onEnd;
        }

        public void Update()
        {
            if (_isEnded)
            {
                return;
            }

            var left = _timeLeft();
            if (left > TimeSpan.Zero)
            {
                _onTick?.Invoke(left);
                return;
            }

            _isEnded = true;
            _onEnd?.Invoke();
        }
    }
}
