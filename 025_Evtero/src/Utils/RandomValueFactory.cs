using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    /// <summary>
    /// Random value generators for the types that have one (int, Vector2D, Color), all drawing
    /// from one shared xorshift generator; other types throw.
    /// </summary>
    public class RandomValueFactory : IRandomValueFactory
    {
        public static readonly IRandomValueFactory DefaultFactory = new RandomValueFactory(new XorshiftRandom(Environment.TickCount | 1));

        private readonly Dictionary<Type, object> _values;

        public RandomValueFactory(XorshiftRandom random)
        {
            _values = new Dictionary<Type, object>
            {
                { typeof(int), new IntRandomValue(random) },
                { typeof(Vector2D), new Vector2DRandomValue(random) },
                { typeof(Color), new ColorRandomValue(random) },
            };
        }

        public IRandomValue<T> GetRandomValue<T>()
        {
            if (_values.TryGetValue(typeof(T), out var value))
                return (IRandomValue<T>)value;
            throw new NotSupportedException("No random value for " + typeof(T));
        }
    }
}
