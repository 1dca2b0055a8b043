using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Holds the awaiter a runner took a reference on until its work is done, and releases it once: a second Release,
    /// or one with no awaiter held, does nothing. Reset hands it the next run's awaiter.
    /// </summary>
    public class OnceDisposableAwaiter
    {
        private Awaiter _awaiter;

        public void Reset(Awaiter awaiter)
        {
            _awaiter = awaiter;
        }

        public void Release()
        {
            var awaiter = _awaiter;
            _awaiter = null;
            awaiter?.Release();
        }
    }
}
