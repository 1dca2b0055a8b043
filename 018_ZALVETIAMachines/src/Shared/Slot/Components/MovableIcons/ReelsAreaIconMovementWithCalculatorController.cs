using Evtero;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// The reels area's movable icons placed where the machine's sticky position calculator puts a cell (409's and 424's
    /// grids, whose cells are not the slot engine's reels).
    /// </summary>
    public class ReelsAreaIconMovementWithCalculatorController : ReelsAreaIconMovementController
    {
        private readonly ISlotStickyPositionCalculator _positionCalculator;

        public ReelsAreaIconMovementWithCalculatorController(IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId, ISlotStickyPositionCalculator positionCalculator)
            : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            _positionCalculator = positionCalculator;
        }

        protected override Vector2D GetIconPosition(Point iconIndex) => _positionCalculator.CalculatePosition(iconIndex);
    }
}
