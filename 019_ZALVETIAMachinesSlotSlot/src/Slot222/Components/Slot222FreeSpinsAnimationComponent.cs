/*
 * Builds the free-spin reel stop as an anticipation-aware series of per-engine stop actions that
 * also play landing animations. The shared landing animators process the stop state before the
 * series is built, and the same animator array is then passed into every per-engine stop action.
 * Each engine index gets its own action, built from that engine's reels, free-spin and
 * anticipation configs, and anticipator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot222.Components
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.Slot.Slot222.Animations;
    using Evtero.Actions.Interval;
    using ReelsEngine;
    using ReelsEngine.BaseGame.Config;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;
    using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
    using ZALVETIA.Machines.Slot.MultiEngine;

    internal class Slot222FreeSpinsAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;
        private readonly IList<int> _anticipationMaxIconForWin;

        public Slot222FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators, IList<int> anticipationMaxIconForWin)
        {
            this._landingAnimators = landingAnimators;
            this._anticipationMaxIconForWin = anticipationMaxIconForWin;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig,
            IReelSoundModel soundModel)
        {
            // Runs before the factory below, so the animators have processed
            // GameStateMachine.Stop, not the response argument, before any stop action receives
            // them.
            BaseLandingAnimator.ProcessResponse(this.GameStateMachine.Stop, this._landingAnimators);
            // The lambda is called with an engine index i. Every per-index lookup (reel engine,
            // sub-view reels, configs, anticipator activator) needs an entry for that index, and
            // the literal true and null pass through unchanged.
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(
                this._reelEngines,
                this._gameConfigs,
                i => new Slot222SequentialAnticipatedSlotStopActionWithLandingAnimation(
                    i,
                    this._reelEngines[i],
                    this._responseHolder.SubViewReels[i],
                    this._gameConfigs[i].FreeSpinConfig,
                    this._gameConfigs[i].AnticipationConfig,
                    soundModel,
                    this.MachineEnvironment.AnticipatorActivator[i],
                    this._landingAnimators,
                    true,
                    this._anticipationMaxIconForWin,
                    null));
        }
    }
}
