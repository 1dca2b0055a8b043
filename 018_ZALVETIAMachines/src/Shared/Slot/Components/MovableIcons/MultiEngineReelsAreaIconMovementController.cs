using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// The icons moved over the reels' area of a multi-engine slot whose cells are engines of one cell (as in
    /// 442's re-spins module): placed as on the reels' area, the icon under a cell read and set on the cell's engine.
    /// </summary>
    public class MultiEngineReelsAreaIconMovementController : ReelsAreaIconMovementController
    {
        private readonly IMultiReelEngineHelper _reelEngineHelper;

        public MultiEngineReelsAreaIconMovementController(IFramePulse framePulse, IReelEngine reelEngine,
            ISlotSceneProvider slotSceneProvider, string containerName, int emptyIconId, IMultiReelEngineHelper reelEngineHelper)
            : base(framePulse, reelEngine, slotSceneProvider, containerName, emptyIconId)
        {
            _reelEngineHelper = reelEngineHelper;
        }

        protected override int GetIconId(Point position)
        {
            var engine = _reelEngineHelper.GetEngine(position);
            var entity = engine.GetStopedEntity(0, 0);
            return entity != null ? engine.EntityComponents.DrawableIndex.Get(entity) : -1;
        }

        protected override AbstractIntervalAction GetSetIconAction(Point position, int iconId)
        {
            return new FuncIntervalAction(() => _reelEngineHelper.GetEngine(position).SetIconId(0, 0, iconId));
        }
    }
}
