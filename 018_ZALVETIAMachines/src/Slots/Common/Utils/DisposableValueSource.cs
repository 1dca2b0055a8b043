using System;

namespace Slots.Common.Utils
{
    /// <summary>A value handed out together with what must be released after it (a package's storage, a stream of it).</summary>
    public sealed class DisposableValueSource<T> : IDisposable
    {
        private readonly IDisposable[] _owned;

        public DisposableValueSource(T value, params IDisposable[] owned)
        {
            Value = value;
            _owned = owned;
        }

        /// <summary>The value; null where the source holds none (a missing package or file).</summary>
        public T Value { get; }

        /// <summary>Releases the value, then what it was opened from.</summary>
        public void Dispose()
        {
            (Value as IDisposable)?.Dispose();
            foreach (var owned in _owned)
            {
                owned?.Dispose();
            }
        }
    }
}
