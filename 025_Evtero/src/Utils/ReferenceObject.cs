/*
 * Holds one value under a ReferenceCount. On the last release it disposes the value if that value
 * implements IDisposable, and it refuses Value once the count has fallen below 1.
 */
using System;

namespace Evtero.Utils
{
    public class ReferenceObject<T>: ReferenceCount where T: class
    {
        private readonly T _value;

        public ReferenceObject(T value)
        {
            _value = value;
        }

        protected override void Dispose()
        {
            (_value as IDisposable)?.Dispose();
        }

        public T Value
        {
            get
            {
                if (Count < 1)
                {
                    throw new InvalidOperationException("get value on reference < 1");
                }
                return _value;
            }
        }
    }
}
