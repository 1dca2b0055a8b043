/*
 * Slot414 lion contract: a settable free-spins flag, state setup, one awaitable roar step chosen
 * by respin mode, and four methods that return interval actions for the caller to run.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using Evtero.Actions.Interval;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions
{
    public interface ISlot414LionsProcessor
    {
        bool IsFreeSpins { get; set; }
        /// <summary>
        /// A call with no argument passes true for isReSpins.
        /// </summary>
        void InitializeStates(bool isReSpins = true);
        Task GetLionRoarActions(Slot367RespinMode reSpinMode, CancellationToken token, bool isReSpin = false);
        AbstractIntervalAction LionPuffUp(string key, bool isReSpin = false);
        AbstractIntervalAction LionWakeUp(string key);
        AbstractIntervalAction BothLionsRoar(bool isReSpin);
        AbstractIntervalAction LionRoar(string key, bool isReSpin = false);
    }
}
