using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>
    /// A slot switcher over the activation controllers of its modes (made in Initialize): switching
    /// rests the other modes, then activates the one asked for.
    /// </summary>
    public abstract class MultiModeSlotSwitcherBase : IMultiModeSlotSwitcher
    {
        protected List<SlotActivationController> ActivationControllers { get; } = new List<SlotActivationController>();

        /// <summary>Makes the modes' activation controllers.</summary>
        public abstract void Initialize();

        public virtual void Switch(int mode)
        {
            foreach (var controller in ActivationControllers.Where(c => c.Mode != mode))
                controller.Deactivate();
            foreach (var controller in ActivationControllers.Where(c => c.Mode == mode))
                controller.Activate();
        }

        public virtual async Task SwitchAsync(int mode, CancellationToken token)
        {
            await Task.WhenAll(ActivationControllers.Where(c => c.Mode != mode).Select(c => c.DeactivateAsync(token)));
            await Task.WhenAll(ActivationControllers.Where(c => c.Mode == mode).Select(c => c.ActivateAsync(token)));
        }
    }
}
