/*
 * A ControlNode for the game, with the base's second argument fixed at 0.
 */
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Core
{
    public class SlotNode : ControlNode
    {
        public SlotNode(Game game) : base(game, 0)
        {
        }
    }
}
