/*
 * Keeps each value boxed as object in one dictionary keyed by tag, and casts it back to the
 * requested type on read.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.SharedServices
{
    /// <summary>
    /// Keeps each tag's value until it is cleared or set again.
    /// </summary>
    public class SlotSharedDataStorage : ISlotSharedDataStorage
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsTag(string tag)
        {
            return _values.ContainsKey(tag);
        }

        public T Get<T>(string tag)
        {
            // Throws KeyNotFoundException for a missing tag and InvalidCastException when the
            // stored value is not a T.
            return (T)_values[tag];
        }

        public T Get<T>(string tag, T defaultValue)
        {
            // A missing tag gives the default, but a stored value of another type still throws on
            // the cast.
            return _values.TryGetValue(tag, out var value) ? (T)value : defaultValue;
        }

        public void Set<T>(string tag, T value)
        {
            _values[tag] = value;
        }

        public void Clear(string tag)
        {
            _values.Remove(tag);
        }
    }
}
