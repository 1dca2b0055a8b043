/*
 * Linear layout group node that starts with strategy entry 1 horizontally and entry 2 vertically
 * from the default collection.
 */
using Evtero.Layouts.Segments;

namespace Evtero.Scene.V3.Layout
{
    public class VerticalLayoutGroupNode : LinearLayoutGroupNode
    {
        public VerticalLayoutGroupNode(Evtero.Game game)
            : base(game, StrategyCollection.DefaultStrategyCollection[1],
                  StrategyCollection.DefaultStrategyCollection[2])
        {
        }
    }
}
