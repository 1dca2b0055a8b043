/*
 * Linear layout group node that starts with strategy entry 2 horizontally and entry 1 vertically
 * from the default collection.
 */
using Evtero.Layouts.Segments;

namespace Evtero.Scene.V3.Layout
{
    public class HorizontalLayoutGroupNode : LinearLayoutGroupNode
    {
        public HorizontalLayoutGroupNode(Evtero.Game game)
            : base(game, StrategyCollection.DefaultStrategyCollection[2],
                  StrategyCollection.DefaultStrategyCollection[1])
        {
        }
    }
}
