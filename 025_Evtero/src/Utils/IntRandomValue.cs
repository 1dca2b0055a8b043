/*
 * Adapts a shared XorshiftRandom to IRandomValue<int>, passing min and max straight to its Next
 * method.
 */
namespace Evtero.Utils
{
    public class IntRandomValue : IRandomValue<int>
    {
        private readonly XorshiftRandom _random;

        public IntRandomValue(XorshiftRandom random)
        {
            _random = random;
        }

        public void Get(int min, int max, out int result)
        {
            result = _random.Next(min, max);
        }
    }
}
