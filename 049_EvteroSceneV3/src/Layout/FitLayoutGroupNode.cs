/*
 * Linear layout group node that starts with entry 0 of the default strategy collection on both
 * axes.
 */
using Evtero.Layouts.Segments;

namespace Evtero.Scene.V3.Layout
{
    public class FitLayoutGroupNode : LinearLayoutGroupNode
    {
        public FitLayoutGroupNode(Evtero.Game game)
            : base(game, StrategyCollection.DefaultStrategyCollection[0],
                  StrategyCollection.DefaultStrategyCollection[0])
        {
        }
    }
}
