using System;

namespace ZALVETIA.Machines.Slot.Common.Infra
{
    /// <summary>
    /// A hold that several callers may take at once: the first hold runs the hold action, and the release that lets
    /// go of the last one runs the release action (a release with nothing held does nothing). Machine 110 holds its
    /// free spins' music while free spins or auto spins run, both at once too.
    /// </summary>
    public class HoldAction
    {
        private readonly Action _onHold;
        private readonly Action _onRelease;
        private int _holds;

        public HoldAction(Action onHold, Action onRelease)
        {
            _onHold = onHold;
            _onRelease = onRelease;
        }

        /// <summary>True while at least one hold is taken.</summary>
        public bool IsHeld => _holds > 0;

        public void Hold()
        {
            if (_holds++ == 0)
            {
                _onHold?.Invoke();
            }
        }

        public void Release()
        {
            if (_holds == 0)
            {
                return;
            }

            if (--_holds == 0)
            {
                _onRelease?.Invoke();
            }
        }
    }
}
