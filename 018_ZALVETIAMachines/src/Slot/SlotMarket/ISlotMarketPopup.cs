/*
 * Exposes a slot market popup's win amount, bonus and free spin win flags, last collect response,
 * scene component and a show completion source.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.SlotMarket
{
    public interface ISlotMarketPopup
    {
        double WinAmount { get; }

		bool IsBonusWin { get; }

		bool IsFreeSpinsWin { get; }

		CollectResponse LastCollectResponse { get; }

        GameComponent GameScene { get; }

        TaskCompletionSource<bool> ShowCompletionSource { get; }
    }
}
