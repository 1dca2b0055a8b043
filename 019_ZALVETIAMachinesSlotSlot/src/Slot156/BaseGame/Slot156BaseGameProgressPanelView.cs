using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot156.BaseGame
{
    /// <summary>The base game's step bar: the "progress_bar" panel of the step bar view.</summary>
    internal class Slot156BaseGameProgressPanelView : Slot156ProgressPanelViewBase
    {
        public Slot156BaseGameProgressPanelView(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
