using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Scatter
{
    /// <summary>
    /// The scatter game on the reels game (BaseScatterGameComponent) that tells the slot when it is over
    /// (SlotEvents.ScatterIsFinished), for what the machine shows after its scatter (onCenter: whether the machine
    /// would show it from the screen's center; this game shows nothing of its own).
    /// </summary>
    public class AdvancedScatterGameComponent : BaseScatterGameComponent
    {
        public AdvancedScatterGameComponent(ScatterType scatterType, bool onCenter) : base(scatterType)
        {
        }

        protected override void OnScatterFinished()
        {
            base.OnScatterFinished();
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.ScatterIsFinished { FreeSpinModeId = SpinResult?.freeSpinModeId ?? 0 });
        }
    }
}
