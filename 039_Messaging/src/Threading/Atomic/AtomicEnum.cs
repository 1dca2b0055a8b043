/*
 * Stores an enum atomically as an int in the base class, converting with the two static functions
 * below.
 */
using System;
using Nucleus.Threading.Atomic;

namespace Messaging.Threading.Atomic {
    /// <summary>Atomic wrapper for some enum type</summary>
    public class AtomicEnum<T> : IntBackedAtomic<T> where T : Enum {
        /// <inheritdoc />
        public AtomicEnum(T value) : base(value, ToInt, ToValue) {
        }
        
        private static int ToInt(T t) {
            // Throws OverflowException when an underlying value does not fit in an int.
            return Convert.ToInt32(t);
        }

        private static T ToValue(int intValue) {
            // Accepts integers that T does not define, without error.
            return (T)Enum.ToObject(typeof(T), intValue);
        }
    }
}
