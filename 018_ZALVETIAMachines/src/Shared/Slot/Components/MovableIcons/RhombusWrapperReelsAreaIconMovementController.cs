using Evtero;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// The reels area's icons of a rhombus slot, each placed, read and set through the rhombus reels: 414's controller of
    /// the same form, out of its extended grid mode.
    /// </summary>
    public class RhombusWrapperReelsAreaIconMovementController : Slot414RhombusWrapperReelsAreaIconMovementController
    {
        public RhombusWrapperReelsAreaIconMovementController(IRhombusReelEngine rhombusReelEngine, IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId)
            : base(false, rhombusReelEngine, framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
        }
    }
}
