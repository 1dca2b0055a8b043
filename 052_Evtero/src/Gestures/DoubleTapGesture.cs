/*
 * Recognizes a double tap from touch begin, move and end calls: a first touch is pressed and
 * released, then a second is pressed and released, both within the time and distance limits
 * measured from the first press. The state is held in three fields: the first touch, whether it
 * was released, and the second touch. Moving too far, a third press or a finished attempt resets
 * all of them through Cancel. On success DoubleTap receives the first touch.
 */
using System;
using Evtero;
using Evtero.Input;

namespace Gestures
{
    public class DoubleTapGesture : ITouchListener
    {
        /// <summary>
        /// Compared with squared distance, so the radius is about 14.1 units; points 10 apart on
        /// both axes give exactly 200 and fail the strict less-than.
        /// </summary>
        private const int SquareDistanceThreshold = 200;
        private const long TimeThreshold = 500;

        private Touch _firstTouch;
        private bool _firstReleased;

        private Touch _secondTouch;

        public event Action<Touch> DoubleTap;

        public void Begin(Touch begin)
        {
            void SetFirstTouch()
            {
                _firstTouch = begin;
                _firstReleased = false;
            }

            // Also true while the first touch is still held, so a new press then replaces it as
            // the first touch.
            if (!_firstReleased)
            {
                SetFirstTouch();
                return;
            }

            // A press after the second touch has begun resets the attempt, and the new press is
            // not kept.
            if (_secondTouch != null)
            {
                Cancel(null);
                return;
            }

            if (IsAcceptableDoubleTap(_firstTouch, begin))
            {
                _secondTouch = begin;
            }
            else
            {
                SetFirstTouch();
            }
        }

        public void Move(Touch begin, Touch move)
        {
            if (_firstTouch?.TouchId == begin.TouchId &&
                !IsDistanceAcceptable(_firstTouch, move))
            {
                Cancel(null);
                return;
            }

            if (_secondTouch?.TouchId == begin.TouchId)
            {
                // Each accepted move replaces _secondTouch, so later moves are compared with the
                // last accepted point, not with the press point.
                if (IsDistanceAcceptable(_secondTouch, move))
                {
                    _secondTouch = move;
                }
                else
                {
                    Cancel(null);
                }
            }
        }

        public void End(Touch begin, Touch up)
        {
            if (_firstTouch != null && !_firstReleased &&
                _firstTouch.TouchId == up.TouchId)
            {
                _firstReleased = true;
                return;
            }

            if (_secondTouch != null && _secondTouch.TouchId == up.TouchId)
            {
                // Compares the first press with the second release, so the whole sequence must fit
                // within TimeThreshold and end near the first press.
                if (IsAcceptableDoubleTap(_firstTouch, up))
                {
                    DoubleTap?.Invoke(_firstTouch);
                }

                Cancel(null);
            }
        }

        public void Cancel(Touch begin)
        {
            _firstTouch = null;
            _firstReleased = false;
            _secondTouch = null;
        }

        private static bool IsAcceptableDoubleTap(Touch touch1, Touch touch2) =>
            touch2.Time - touch1.Time < TimeThreshold &&
            IsDistanceAcceptable(touch1, touch2);

        private static bool IsDistanceAcceptable(Touch touch1, Touch touch2) =>
            Point.DistanceSquared(touch1.Location, touch2.Location) <
            SquareDistanceThreshold;
    }
}
