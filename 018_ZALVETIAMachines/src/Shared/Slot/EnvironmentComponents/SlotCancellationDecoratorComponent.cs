using System.Threading;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>Passes the slot's cancellation (cancelled when the slot closes) on as ISlotCancellation.</summary>
    public class SlotCancellationDecoratorComponent : SlotComponent, ISlotCancellation
    {
        public CancellationTokenSource TokenSource => MachineEnvironment.CancellationTokenSource;

        public CancellationToken Token => TokenSource?.Token ?? CancellationToken.None;
    }
}
