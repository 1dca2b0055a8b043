/*
 * Writes the bowl progress text, "total/threshold" or just the total, into txt_progress under the
 * bowl_progress node. SetProgress runs directly at game start or, wrapped by
 * GetUpdateOrEmptyAction, during a spin's sequence of actions. The wrapper yields an update only
 * when the last spin's milestones differ from the previous ones. Thresholds always come from the
 * start game's configuration.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Progressive
{
    /// <summary>
    /// The bowl's progress panel: the total gathered towards the milestone the bowl stands at, out of
    /// that milestone's threshold, from the last spin's milestones (the start's before any spin).
    /// </summary>
    public class Slot409BowlProgressiveController
    {
        private const string ProgressNodeId = "bowl_progress";
        private const string ProgressTextId = "txt_progress";

        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot409BowlProgressiveController(ISlotSceneProvider sceneProvider,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _sceneProvider = sceneProvider;
            _spinModel = spinModel;
            _startModel = startModel;
        }

        /// <summary>
        /// Last spin first, the start game's before any spin.
        /// </summary>
        private Slot409MilestonesModel Milestones => _spinModel.Current?.MilestonesModel ?? _startModel.Current?.MilestonesModel;

        public void SetProgress()
        {
            var milestones = Milestones;
            var text = _sceneProvider.SlotScene.FindById<ControlNode>(ProgressNodeId)?.FindById<BitmapTextNode>(ProgressTextId);
            // A missing model, node or text leaves the panel untouched.
            if (milestones == null || text == null)
            {
                return;
            }

            var thresholds = _startModel.Current?.MilestonesConfigurationModel?.ThresholdById;
            // Total 40 at a milestone whose threshold is 100 shows "40/100"; with no threshold for
            // that id it shows "40".
            text.TextRenderer.Text = thresholds != null && thresholds.TryGetValue(milestones.CurrentMilestoneId, out var threshold)
                ? $"{milestones.Total}/{threshold}"
                : milestones.Total.ToString();
        }

        /// <summary>
        /// The panel's update where the last spin changed the bowl's total, else nothing.
        /// </summary>
        public AbstractIntervalAction GetUpdateOrEmptyAction()
        {
            // Taken from the spin only, without a start fallback, so before any spin the result is
            // the empty action.
            var current = _spinModel.Current?.MilestonesModel;
            var previous = _spinModel.Previous?.MilestonesModel ?? _startModel.Current?.MilestonesModel;
            // An update is made when the total or the milestone id changed, or when there is
            // nothing to compare against.
            if (current == null || (previous != null && previous.Total == current.Total && previous.CurrentMilestoneId == current.CurrentMilestoneId))
            {
                // A zero-length action so callers can always sequence the result without a null
                // check.
                return new EmptyIntervalAction(0);
            }

            // SetProgress reads the milestones when the action runs, not when it is built.
            return new FuncIntervalAction(SetProgress);
        }
    }
}
