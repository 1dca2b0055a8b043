/*
 * Holds the jackpot items, looked up by name or by numeric id; InitializeItems fills them and
 * Update refreshes them.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    public interface IJackpotDataProvider
    {
        IReadOnlyList<IJackpotItem> Items { get; }

        void InitializeItems();

        IJackpotItem GetJackpotItemByName(NamedJackpot jackpotName);

        IJackpotItem GetJackpotItemById(long jackpotId);

        void Update();
    }
}
