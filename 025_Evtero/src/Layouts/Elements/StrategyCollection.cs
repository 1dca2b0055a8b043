/*
 * Registers the six element layout strategies in one array, reachable by the constants below, and
 * keeps one shared default instance.
 */
using Evtero.Utils;

namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// The element layout strategies by their IntType, the order the layout group nodes and
    /// builders index them in.
    /// </summary>
    public class StrategyCollection : AbstractItemArray<AbstractStrategy>
    {
        /// <summary>
        /// Each constant equals the IntType the matching strategy passes to its base constructor,
        /// for example 2 for HorizontalLinearStrategy and 3 for VerticalLinearStrategy.
        /// </summary>
        public const int HorizontalFlowStrategy = 0;
        public const int VerticalFlowStrategy = 1;
        public const int HorizontalLinearStrategy = 2;
        public const int VerticalLinearStrategy = 3;
        public const int HorizontalReverseFlowStrategy = 4;
        public const int VerticalReverseFlowStrategy = 5;

        /// <summary>
        /// The default size of 6 covers indices 0 to 5.
        /// </summary>
        public StrategyCollection(int size = 6) : base(size)
        {
            Set(new Elements.HorizontalFlowStrategy());
            Set(new Elements.VerticalFlowStrategy());
            Set(new Elements.HorizontalLinearStrategy());
            Set(new Elements.VerticalLinearStrategy());
            Set(new Elements.HorizontalReverseFlowStrategy());
            Set(new Elements.VerticalReverseFlowStrategy());
        }

        public static AbstractItemArray<AbstractStrategy> DefaultStrategyCollection = new StrategyCollection();
    }
}
