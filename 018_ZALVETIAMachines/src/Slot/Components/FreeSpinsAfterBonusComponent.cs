using Slots.Common;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// A slot whose bonus game wins free spins: when the bonus game tells its prize of free spins (the mini game's
    /// FreeSpinWin), the slot's components hear that the bonus ended with free spins (BonusEndEvents.FreeSpinWin).
    /// </summary>
    public class FreeSpinsAfterBonusComponent : ListenerSlotComponent, IListener<ZALVETIA.Machines.Minigame.FreeSpinWin>
    {
        public void Handle(ZALVETIA.Machines.Minigame.FreeSpinWin message)
        {
            MachineEnvironment.EventAggregator.SendMessage(new BonusEndEvents.FreeSpinWin(message.FreeSpinsNumber));
        }
    }
}
