/*
 * Registers the fit, fill and linear segment strategies and exposes index constants for them. A
 * static default instance is shared, and the flow strategies fetch the linear strategy from it by
 * LinearStrategy.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Layouts.Segments
{
    public class StrategyCollection : AbstractItemArray<AbstractStrategy>
    {
        
        public const int FitStrategy       = 0;
        public const int FillStrategy      = 1;
        public const int LinearStrategy    = 2;
    
        public StrategyCollection(int size = 3) : base(size)
        {
            base.Set(new FitStrategy());
            base.Set(new FillStrategy());
            base.Set(new LinearStrategy());
        }

        
        public static AbstractItemArray<AbstractStrategy> DefaultStrategyCollection = new StrategyCollection();
    }
}
