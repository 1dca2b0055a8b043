using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot379.Features.FreeSpins
{
    /// <summary>The free spins counter of the 379 family: the common counter over its indicator's node and states.</summary>
    public class Slot379CustomFreeSpinsIndicatorController : CustomFreeSpinsIndicatorController
    {
        public Slot379CustomFreeSpinsIndicatorController(ISlotSceneProvider sceneProvider, Slot379IndicatorController indicator)
            : base(sceneProvider, indicator)
        {
        }
    }
}
