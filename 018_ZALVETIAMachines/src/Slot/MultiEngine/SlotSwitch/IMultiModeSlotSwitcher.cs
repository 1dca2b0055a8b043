using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>Shows a multi-engine slot in one of its game modes: the mode's engines and scene parts active, the others not.</summary>
    public interface IMultiModeSlotSwitcher
    {
        /// <summary>Switches to the mode at once.</summary>
        void Switch(int mode);

        /// <summary>Switches to the mode, done when the scene parts have played their states.</summary>
        Task SwitchAsync(int mode, CancellationToken token);
    }
}
