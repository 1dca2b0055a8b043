/*
 * Builds the stop sequence for one engine of a multi-engine slot and shares anticipation state
 * with the other engines through CheeseBurgerAnticipationParameter. Success counts carry over
 * between reels and engines: CalculateSuccessAttempts adds the shared totals, and
 * CreateReelStopAction writes the result back. Lock state is shared too, so a reel counts as lost
 * only when the shared parameter reports its index locked. A newly locked index disables the
 * anticipators that every engine has recorded. Only the last rotating engine appends the
 * whole-slot wait and the sound teardown.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot107.Animations
{
    internal class CheeseBurgerSlotStopAction : SlotStopAction
    {
        internal CheeseBurgerSlotStopAction(IReadOnlyList<ReelEngine> engines, int engineIndex, List<List<int>> viewReels, ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator, CheeseBurgerAnticipationParameter anticipationParameter)
            : base(engines[engineIndex], viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
            _anticipationParameter = anticipationParameter;
            _isLastRotationEngine = MultiEngineUtils.IsLastRotationEngine(engines, engineIndex);
        }
        
        protected int[] SuccessAttempts;
        protected override AbstractIntervalAction Build()
        {
            // Reset on each build, so lock and attempt state from an earlier spin stays out.
            // Cross-engine state lives in the shared parameter.
            IsLocked = new bool[AnticipationConfig.AnticipationIcons.Length];
            AllAttempts = new int[AnticipationConfig.AnticipationIcons.Length];
            var stops = new List<AbstractIntervalAction> { new ReelStopSoundAction(Engine, Sounds.GetStopReelSound()) };
            for (var reel = 0; reel < Engine.ReelConfig.ReelCount; reel++)
            {
                var param = CollectParams(reel);
                stops.Add(CreateReelStopAction(reel, param));
                stops.Add(param.DisableAnticipatorAction);
            }

            if (_isLastRotationEngine)
            {
                stops.Add(new WaitForSlotStop(Engine));
                stops.Add(new StopSoundAction(Sounds.GetReelAccelerationSound()));
                stops.Add(new FadeStopSoundAction(Sounds.GetStartSpinSound()));
            }
            
            return new SeriesAction((IList<AbstractIntervalAction>) stops);
        }

        protected override void CheckToAddStopAnticipatiors(int index, bool isLocked, int[] successAttempts, List<AbstractIntervalAction> disableActions)
        {
            var successAnticipators = StopAnticipatorForIndex(index, successAttempts[index]).ToList();
            // Overwrites this engine's entry, so the dictionary holds each engine's latest
            // anticipators.
            _anticipationParameter.StopAttemptsActivators[Engine] = successAnticipators;
                
            // Only the first change into locked for an index adds disable actions, and it adds
            // those of all engines.
            if (!IsLocked[index] && isLocked)
            {
                IsLocked[index] = true;
                foreach (var activatingSet in _anticipationParameter.StopAttemptsActivators.Values)
                    disableActions.AddRange(activatingSet);
            }
        }

        protected readonly CheeseBurgerAnticipationParameter _anticipationParameter;
        private readonly bool _isLastRotationEngine;

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int minIconForWin, int[] successAttempts)
        {
            _anticipationParameter.TrySetLocked(index, hasReel && !hasIcon);
            // A loss needs both the base verdict and the shared lock for this index.
            return base.IsLose(hasReel, hasIcon, index, minIconForWin, successAttempts) && _anticipationParameter.IsLocked(index);
        }

        protected override int[] CalculateSuccessAttempts(int reel)
        {
            var calculateSuccessAttempts = base.CalculateSuccessAttempts(reel);

            for (int i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                // Example: base counts [1, 0] with shared totals [2, 1] give [3, 1].
                // AllSuccessAttempts needs at least one entry per anticipation icon.
                calculateSuccessAttempts[i] += _anticipationParameter.AllSuccessAttempts[i];
            }

            SuccessAttempts = calculateSuccessAttempts;
            return calculateSuccessAttempts;
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            var reelStopAction = base.CreateReelStopAction(reel, parameters);
            // Published after the base call, so the next reel or engine adds onto these counts.
            _anticipationParameter.AllSuccessAttempts = SuccessAttempts;
            return reelStopAction;
        } 
    }
}
