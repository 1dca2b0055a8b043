/*
 * Holds a value of any type as an int so that Volatile and Interlocked operations can act on it.
 * Two converters, supplied by a subclass through the protected constructor, map between the type
 * and the int, and every read or exchange passes through them.
 */
namespace Nucleus.Threading.Atomic
{
    using System;
    using System.Threading;

    public class IntBackedAtomic<T> : IAtomicValue<T>
    {
        private int _backedValue;
        private readonly Func<T, int> _toBackedValueConverter;
        private readonly Func<int, T> _toValueConverter;

        protected IntBackedAtomic(T value, Func<T,int> toBackedValueConverter, Func<int,T> toValueConverter)
        {
            _toBackedValueConverter = toBackedValueConverter;
            _toValueConverter = toValueConverter;
            // The initial value is converted with the parameter and written with a plain store,
            // not a volatile one.
            _backedValue = toBackedValueConverter(value);
        }

        public T GetValue()
        {
            // A volatile read, so it observes the newest value written on
            // another thread.
            return _toValueConverter(Volatile.Read(ref _backedValue));
        }

        public T Exchange(T newValue)
        {
            // The new value is converted before the swap and the old int after it, so the result
            // is the value this call replaced.
            return _toValueConverter(Interlocked.Exchange(ref _backedValue, _toBackedValueConverter(newValue)));
        }
    }
}
