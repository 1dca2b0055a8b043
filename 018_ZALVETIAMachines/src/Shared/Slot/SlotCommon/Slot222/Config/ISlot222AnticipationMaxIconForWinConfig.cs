using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config
{
    /// <summary>The icons whose anticipation plays only up to the count that can still win.</summary>
    public interface ISlot222AnticipationMaxIconForWinConfig
    {
        IList<int> AnticipationMaxIconForWin { get; }
    }
}
