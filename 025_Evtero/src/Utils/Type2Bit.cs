/*
 * Gives each registered Type its own bit flag in registration order, so sets of types can be
 * combined into one uint mask. RegisterType returns the existing bit for a known type and
 * otherwise takes the next free one: the first type gets 1u << 0 = 1, and the third gets 1u << 2 =
 * 4. GetBitType only looks up, and throws for a type that was never registered. Both paths lock
 * the dictionary, and Default is one shared instance.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    public class Type2Bit
    {
        private readonly Dictionary<Type, uint> _dictionary = new Dictionary<Type, uint>();
        private int _currentBit;

        public int LastFreeBit => _currentBit;

        public uint GetBitType<T>()
        {
            return GetBitType(typeof(T));
        }

        public uint GetBitType(Type type)
        {
            uint result;
            lock (_dictionary)
            {
                if (!_dictionary.TryGetValue(type, out result))
                {
                    throw new InvalidOperationException("bit type not registered");
                }
            }
            return result;
        }

        public uint RegisterType<T>()
        {
            return RegisterType(typeof(T));
        }

        public uint RegisterType(Type type)
        {
            uint result;
            lock (_dictionary)
            {
                if (!_dictionary.TryGetValue(type, out result))
                {
                    // The shift count is masked to 5 bits, so a 33rd type is refused rather than
                    // given a bit that collides with the first.
                    if (_currentBit >= 32)
                    {
                        throw new InvalidOperationException("no free bit left for type");
                    }
                    result = 1u << _currentBit;
                    _dictionary.Add(type, result);
                    _currentBit++;
                }
            }
            return result;
        }


        public static readonly Type2Bit Default = new Type2Bit();
    }
}
