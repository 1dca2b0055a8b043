/*
 * Supplies one jackpot item, with Initialize and Update calls and disposal.
 */
using System;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    public interface IJackpotItemDataProvider : IDisposable
    {
        IJackpotItem JackpotItem { get; }

        void Initialize();

        void Update();
    }
}
