/*
 * Linear layout group node that starts with entry 1 of the default strategy collection on both
 * axes.
 */
using Evtero.Layouts.Segments;

namespace Evtero.Scene.V3.Layout
{
    public class FillLayoutGroupNode : LinearLayoutGroupNode
    {
        public FillLayoutGroupNode(Evtero.Game game)
            : base(game, StrategyCollection.DefaultStrategyCollection[1],
                  StrategyCollection.DefaultStrategyCollection[1])
        {
        }
    }
}
