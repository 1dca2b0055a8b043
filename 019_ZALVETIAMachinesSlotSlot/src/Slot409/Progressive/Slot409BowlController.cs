/*
 * Drives the bowl scene node's state machine by posting named events: "default", "win", or
 * "milestone_N" for the current milestone. The node is looked up on every call, and each post is
 * guarded with ?. so a null node just skips the event. Milestones come from the last spin and fall
 * back to the start game's before any spin.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Progressive
{
    /// <summary>
    /// The bowl on the reels: its state for the milestone it stands at, its win when its icons are
    /// replaced, and its default state.
    /// </summary>
    public class Slot409BowlController
    {
        private const string BowlNodeId = "bowl";
        private const string DefaultState = "default";
        private const string WinState = "win";
        private const string MilestoneStatePattern = "milestone_{0}";
        /// <summary>
        /// How long WinAsync waits through GameTimer.Wait after posting the win event.
        /// </summary>
        private const int WinDuration = 1000;

        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot409BowlController(ISlotSceneProvider sceneProvider,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _sceneProvider = sceneProvider;
            _spinModel = spinModel;
            _startModel = startModel;
        }

        /// <summary>
        /// Found anew on each access instead of cached, so it follows whatever scene the provider
        /// currently holds.
        /// </summary>
        private ControlNode Bowl => _sceneProvider.SlotScene.FindById<ControlNode>(BowlNodeId);

        public void Default()
        {
            Bowl?.PostStateMachineEvent(DefaultState);
        }

        public void SetProgress()
        {
            var milestones = _spinModel.Current?.MilestonesModel ?? _startModel.Current?.MilestonesModel;
            if (milestones != null)
            {
                // A current milestone id of 3 posts "milestone_3"; with no milestones anywhere
                // nothing is posted.
                Bowl?.PostStateMachineEvent(string.Format(MilestoneStatePattern, milestones.CurrentMilestoneId));
            }
        }

        public Task WinAsync(CancellationToken token)
        {
            Bowl?.PostStateMachineEvent(WinState);
            // The wait runs even when no bowl node was found, and the token can end it early.
            return GameTimer.Wait(WinDuration, token: token);
        }
    }
}
