/*
 * Keeps the base class's movement logic but routes icon position lookup, icon id reads and icon id
 * writes through the rhombus reel engine. It also carries the grid mode flag that the movement
 * provider uses to select it.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Point = Evtero.Point;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement
{
    public class Slot414RhombusWrapperReelsAreaIconMovementController : ReelsAreaIconMovementController, ISlot414ReelAreaIconMovementController
    {
        private readonly IRhombusReelEngine _rhombusReelEngine;

        public bool IsExtendedGridMode { get; set; }

        public Slot414RhombusWrapperReelsAreaIconMovementController(bool isExtendedGridMode, IRhombusReelEngine rhombusReelEngine, IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId) : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            IsExtendedGridMode = isExtendedGridMode;
            _rhombusReelEngine = rhombusReelEngine;
        }

        protected override Vector2D GetIconPosition(Point target)
        {
            return _rhombusReelEngine.GetIconPositionOnReels(target);
        }

        protected override int GetIconId(Point position)
        {
            return _rhombusReelEngine.GetStopedIconIndex(position.X, position.Y);
        }

        /// <summary>
        /// Wraps the write in an interval action, so the icon id changes only when the action runs,
        /// not when it is built. The lambda captures position and iconId.
        /// </summary>
        protected override AbstractIntervalAction GetSetIconAction(Point position, int iconId)
        {
            return new FuncIntervalAction(() => _rhombusReelEngine.SetIconId(position.X, position.Y, iconId));
        }
    }
}
