/*
 * An integer holder whose reads and exchanges go through Interlocked.
 */
using System.Threading;

namespace Nucleus.Threading.Atomic
{
    public class AtomicValue : IAtomicValue<int>
    {
        private int _value;

        public AtomicValue(int value)
        {
            _value = value;
        }

        public int GetValue()
        {
            // CompareExchange with 0 and 0 leaves the value unchanged; it only ever writes 0 over
            // an existing 0, and it returns the current value atomically.
            return Interlocked.CompareExchange(ref _value, 0, 0);            
        }

        public int Exchange(int newValue)
        {
            return Interlocked.Exchange(ref _value, newValue);
        }
    }
}
