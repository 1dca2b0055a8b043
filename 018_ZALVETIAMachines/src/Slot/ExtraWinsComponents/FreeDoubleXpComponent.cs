using ReelsEngine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// After a spin the server calls a free XP big win (FREE_XP_BIG_WIN: double experience for free), tells the slot
    /// game so the host grants and shows it; the slot waits until the host releases the awaiter.
    /// </summary>
    public class FreeDoubleXpComponent : SlotComponent, IRunnerComponent
    {
        public const string FreeXpBigWinType = "FREE_XP_BIG_WIN";

        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            if (CurrentResponse?.WinType == FreeXpBigWinType)
            {
                awaiter?.AddRef();
                MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.FreeXpBigWinReceived(awaiter));
            }
        }
    }
}
