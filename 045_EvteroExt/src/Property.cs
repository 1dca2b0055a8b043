/*
 * Holds a value that may be unset and raises ValueChanged when an assignment changes it. The Value
 * getter throws until a value is given. The implicit conversion reads the field directly without
 * that check, so an unset property converts to default(T).
 */
namespace Evtero.Ext
{
    using System;
    using System.Collections.Generic;

    public class Property<T>
    {
        private T _value;

        public event Action<T> ValueChanged = a => {
        };

        public Property()
        {
        }

        public Property(T value)
        {
            this.HasValue = true;
            this._value = value;
        }

        public static implicit operator T(Property<T> property)
        {
            return property._value;
        }

        public T Value
        {
            get
            {
                if (!this.HasValue)
                {
                    throw new InvalidOperationException("Property must have a value.");
                }
                return this._value;
            }
            set
            {
                // The first assignment always raises, even with default. For example, on a new
                // Property<int>, setting 0 raises, and setting 0 again does not.
                if (this.HasValue && EqualityComparer<T>.Default.Equals(this._value, value))
                {
                    return;
                }
                this.HasValue = true;
                this._value = value;
                this.ValueChanged(value);
            }
        }

        /// <summary>
        /// Set only by the value constructor or the setter, and never cleared again.
        /// </summary>
        public bool HasValue { get; private set; }
    }
}
