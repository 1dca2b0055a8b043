/*
 * Ticker controller for one machine's social jackpot, set up by Initialize.
 */
using System;

namespace ZALVETIA.Machines.Shared.SharedSlot.SocialJackpot
{
    public interface ISharedSlotSocialJackpotTickerController : IDisposable
    {
        int MachineId { get; }
        void Initialize(SharedSlotSocialJackpotModel jackpot);
    }
}
