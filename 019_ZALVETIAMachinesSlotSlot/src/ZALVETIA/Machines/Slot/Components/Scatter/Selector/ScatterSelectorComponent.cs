using ZALVETIA.Machines.Slot.Scatter;

namespace ZALVETIA.Machines.Slot.Components.Scatter.Selector
{
    /// <summary>
    /// The scatter's selection of a slot without a game state machine: as the reels enter their scatter, the pick is
    /// asked of the server and its prize told the slot (BaseScatterGameComponent); no scatter icon is touched, so it
    /// names no scatter type.
    /// </summary>
    public class ScatterSelectorComponent : BaseScatterGameComponent
    {
        public ScatterSelectorComponent() : base(null)
        {
        }
    }
}
