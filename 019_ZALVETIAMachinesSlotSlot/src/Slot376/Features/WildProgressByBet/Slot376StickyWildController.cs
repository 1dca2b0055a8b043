/*
 * Shows a sticky wild over each cell that the current spin answer's mystery replacements name. It
 * plays one animation on all of them at once, then hides them. The three methods share the _wilds
 * list, so they are meant to run in order: CreateIconsAsync, RunAnimationAsync, then
 * DisposeObjects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>
    /// The sticky wilds over the cells the current answer's replacements name: each cell's wild (`sticky_wild_R_L`, R
    /// the reel and L the row; its states `show`, the animation asked and `hide`: invented) shown over the reels, played
    /// together, and hidden.
    /// </summary>
    public class Slot376StickyWildController : ISlot376StickyWildController
    {
        /// <summary>
        /// {0} is the reel (Position.X) and {1} the row (Position.Y). For example, X=2 and Y=1 give
        /// "sticky_wild_2_1".
        /// </summary>
        private const string WildId = "sticky_wild_{0}_{1}";

        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IResponseProvider<Slot376MaasSpinModel> _responseProvider;
        private readonly ReelEngineOverlappingIconsController _overlappingIconsController;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Filled by CreateIconsAsync and emptied only by DisposeObjects, so calling create twice
        /// without a dispose lists the same nodes twice.
        /// </summary>
        private readonly List<ControlNode> _wilds = new List<ControlNode>();

        public Slot376StickyWildController(ISlotSceneProvider sceneProvider, IResponseProvider<Slot376MaasSpinModel> responseProvider,
            ReelEngineOverlappingIconsController overlappingIconsController, IFramePulse framePulse)
        {
            _sceneProvider = sceneProvider;
            _responseProvider = responseProvider;
            _overlappingIconsController = overlappingIconsController;
            _framePulse = framePulse;
        }

        public Task CreateIconsAsync(CancellationToken token)
        {
            // Cancellation is checked once, before any node is shown.
            token.ThrowIfCancellationRequested();
            // A missing answer or missing replacements give an empty loop, so nothing is shown.
            foreach (var replacement in _responseProvider.Current?.MysteryIconReplacements?.MysteryIconReplacements ?? new())
            {
                // A cell with no matching node in the scene is skipped.
                if (_sceneProvider.SlotScene?.FindById<ControlNode>(string.Format(WildId, replacement.Position.X, replacement.Position.Y)) is { } wild)
                {
                    wild.PostStateMachineEvent("show");
                    _overlappingIconsController.Add(wild);
                    _wilds.Add(wild);
                }
            }

            // All the work is done synchronously, so the task is already completed.
            return Task.CompletedTask;
        }

        public Task RunAnimationAsync(string animation, CancellationToken token)
        {
            // Makes one wait action per shown wild.
            var actions = _wilds.Select(wild => wild.PostStateMachineEventAndWait(animation)).ToList();
            // Run in parallel, so the task ends when the slowest wild's animation ends.
            return _framePulse.StartActionAsync(new ParallelInterval(actions), token);
        }

        public void DisposeObjects()
        {
            _wilds.ForEach(wild => wild.PostStateMachineEvent("hide"));
            // Clearing lets the next CreateIconsAsync start from an empty list.
            _wilds.Clear();
        }
    }
}
