using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Config
{
    /// <summary>A game mode's award zone: the board's side (in cells) and the sizes a zone may take.</summary>
    public interface IAwardZoneConfig
    {
        int BoardSize { get; }

        IList<int> AllowedSizes { get; }
    }
}
