/*
 * Produces random vectors and colours by interpolating between min and max with one random weight
 * from NextFloat. Every component shares that weight, so the results lie on the straight line
 * between the two ends rather than anywhere in the box they span.
 */
namespace Evtero.Utils
{
    public class Vector2DRandomValue : IRandomValue<Vector2D>
    {
        private readonly XorshiftRandom _random;

        public Vector2DRandomValue(XorshiftRandom random)
        {
            _random = random;
        }

        public void Get(Vector2D min, Vector2D max, out Vector2D result)
        {
            Vector2D.LinearInterpolation(in min, in max, _random.NextFloat(), out result);
        }
    }

    public class ColorRandomValue : IRandomValue<Color>
    {
        private readonly XorshiftRandom _random;

        public ColorRandomValue(XorshiftRandom random)
        {
            _random = random;
        }

        public void Get(Color min, Color max, out Color result)
        {
            Color.LinearInterpolation(in min, in max, _random.NextFloat(), out result);
        }
    }
}
