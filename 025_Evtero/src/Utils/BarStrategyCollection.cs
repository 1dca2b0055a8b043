/*
 * Holds the two bar strategies in a two-slot array, where each constant is the slot its strategy
 * registers at, and exposes a shared default instance.
 */
namespace Evtero.Utils
{
    public class BarStrategyCollection : AbstractItemArray<AbstractBarStrategy>
    {
        public const int FixedStrategy = 0;
        public const int ProportionalStrategy = 1;

        /// <summary>
        /// A size below 2 makes the Set calls throw, because ProportionalStrategy goes into slot 1.
        /// </summary>
        public BarStrategyCollection(int size = 2) : base(size)
        {
            Set(new Evtero.Utils.FixedStrategy());
            Set(new Evtero.Utils.ProportionalStrategy());
        }

        public static AbstractItemArray<AbstractBarStrategy> DefaultStrategyCollection = new BarStrategyCollection();
    }
}
