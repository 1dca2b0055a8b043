/*
 * Returns a random game field of regular icons as nested integer lists.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public interface ISlot421IconsProvider
    {
        List<List<int>> GetRandomGameFieldRegularIcons();
    }
}
