/*
 * Adds only a grid mode flag to the shared reels-area icon movement controller, so the movement
 * provider can select this instance by mode. All movement behaviour comes from the base class.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement
{
    public class Slot414ReelsAreaIconMovementController : ReelsAreaIconMovementController, ISlot414ReelAreaIconMovementController
    {
        public bool IsExtendedGridMode { get; set; }

        public Slot414ReelsAreaIconMovementController(bool isExtendedGridMode, IFramePulse framePulse, IReelEngine reelEngine, ISlotSceneProvider slotSceneProvider,
            string containerName, int emptyIconId) : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            IsExtendedGridMode = isExtendedGridMode;
        }
    }
}
