using System;
using System.Threading;
using System.Threading.Tasks;
using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Preloader;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot game as its host starts it: the preloader to show, then the loading of its scene; the lobby's
    /// plugin screen hosts it as a plug-in.
    /// </summary>
    public interface IAbstractSlotGame : IPlugin
    {
        AbstractPreloaderControl GetPreloader();

        Task LoadAsync(CancellationToken cancellationToken);

        /// <summary>The slot's out-of-coins popup: the host shows it and releases the awaiter when it closes.</summary>
        event Action<Awaiter> OutOfCoins;

        void ShowOutOfCoins(Awaiter awaiter);
    }
}
