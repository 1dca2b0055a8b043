using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.Comparer
{
    /// <summary>
    /// The draw order of the 355 family's multi-engine machines (451's module hands it its scatter
    /// icons): on every engine the scatters draw above the other icons.
    /// </summary>
    public class Slot355MultiEngineScatterDrawOrderComponent : MultiEngineIconsDrawOrderComponent
    {
        public Slot355MultiEngineScatterDrawOrderComponent(List<int> scatIcons) : base(scatIcons)
        {
        }
    }
}
