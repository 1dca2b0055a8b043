using System.Collections.Generic;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>Draws the anticipators that its list holds, each at its own position, as one scene part.</summary>
    interface IReferenceAnticipatorsRender
    {
        List<ReferenceAnticipator> Anticipators { get; }

        GameComponent GameComponent { get; }
    }
}
