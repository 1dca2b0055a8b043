using ZALVETIA.Machines.Shared.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Components
{
    /// <summary>
    /// Slot390's background sounds: the auto spins', free spins' and re-spins' loops as the machine's state changes
    /// (the shared sounds' names: no file gives 390's own).
    /// </summary>
    public class Slot390SoundComoponent : AutoSpinsFreeSpinsSoundComponent
    {
        public Slot390SoundComoponent(SlotStateListenerComponent stateListener)
            : base(stateListener)
        {
        }
    }
}
