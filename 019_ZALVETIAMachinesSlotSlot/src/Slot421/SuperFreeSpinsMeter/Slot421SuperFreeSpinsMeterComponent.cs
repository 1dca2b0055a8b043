/*
 * Slot component that, once base initialization has finished, puts the super free spins meter
 * straight into the state for the current milestone, without the animated update.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter
{
    public class Slot421SuperFreeSpinsMeterComponent : SlotComponent
    {
        private readonly Slot421SuperFreeSpinsMeterController _meterController;

        public Slot421SuperFreeSpinsMeterComponent(Slot421SuperFreeSpinsMeterController meterController)
        {
            _meterController = meterController;
        }

        public override async Task InitializeAsync(CancellationToken token)
        {
            // Base initialization completes before the meter is set, so SetProgress runs only
            // after the component is initialized.
            await base.InitializeAsync(token);
            _meterController.SetProgress();
        }
    }
}
