using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// The reels area's icons of a rhombus slot: each placed on its cell where the rhombus reels show it, the cell's icon
    /// read and set through them (as 414's controller of the same form).
    /// </summary>
    public class RhombusWrapperReelsAreaIconMovementController : ReelsAreaIconMovementController
    {
        private readonly IRhombusReelEngine _rhombusReelEngine;

        public RhombusWrapperReelsAreaIconMovementController(IRhombusReelEngine rhombusReelEngine, IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId)
            : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            _rhombusReelEngine = rhombusReelEngine;
        }

        protected override Vector2D GetIconPosition(Point target) => _rhombusReelEngine.GetIconPositionOnReels(target);

        protected override int GetIconId(Point position) => _rhombusReelEngine.GetStopedIconIndex(position.X, position.Y);

        protected override AbstractIntervalAction GetSetIconAction(Point position, int iconId)
        {
            return new FuncIntervalAction(() => _rhombusReelEngine.SetIconId(position.X, position.Y, iconId));
        }
    }
}
