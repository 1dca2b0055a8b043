/*
 * Holds one boolean flag in an int so that Interlocked can set and read it atomically.
 * CompareExchange(0, 0) only reads.
 */
using System.Threading;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine
{
    public class Slot421ReelEngineStateProvider
    {
        private int _animateOverFrame;

        public bool AnimateOverFrame
        {
            set => Interlocked.Exchange(ref _animateOverFrame, value ? 1 : 0);
            get => Interlocked.CompareExchange(ref _animateOverFrame, 0, 0) == 1;
        }
    }
}
