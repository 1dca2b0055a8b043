using System.Collections.Generic;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>Lightens the anticipation effects of a slot's reels before they play (their backgrounds and borders).</summary>
    interface IAnticipatorOptimizer
    {
        void OptimizeAnticipatorBackgrounds(IEnumerable<GameComponent> objects);

        void OptimizeAnticipatorBorders(IEnumerable<GameComponent> objects);
    }
}
