/*
 * Regular-spin animations for all reel engines. Spin starts run in parallel per engine, with the
 * regular start sound and a spin config chosen from slot state. Line wins go to one
 * Slot122RegularSpinLineAction that handles every engine together, using the multi-engine wild,
 * bonus and scatter index lists. The slot stop is built per engine by Slot122Helper. It passes
 * through the shared Slot122SlotStopComponent only when CheckFeature finds the feature on engine
 * 0.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot122.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Animations
{
    internal class Slot122RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        private readonly Slot122SlotStopComponent _slotStopComponent;

        public Slot122RegularSpinAnimationComponent(Slot122SlotStopComponent slotStopComponent)
        {
            _slotStopComponent = slotStopComponent;
        }

        /// <summary>
        /// One start action per engine with that engine's anticipator, anticipation config and line
        /// renderer, all run in parallel.
        /// </summary>
        protected override AbstractIntervalAction CreateStartSpinAnimation()
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(
                _reelEngines,
                i => new Slot122StartParallelSpinAction(
                    _reelEngines[i],
                    MachineEnvironment.AnticipatorActivator[i],
                    _gameConfigs[i].AnticipationConfig,
                    _linesRenderObjects[i],
                    GetRegularSoundModel().GetStartSpinSound(),
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i])));
        }

        protected override AbstractIntervalAction CreateLineAnimation(
            SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // One spin config per engine, in engine order, because the line action indexes all its
            // lists by engine index.
            var spinConfigs = new List<ISpinConfig>();
            for (var i = 0; i < _reelEngines.Count; i++)
            {
                spinConfigs.Add(MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]));
            }

            // All engines share a single line action rather than one each, so their lines are
            // blinked and cycled in one sequence.
            return new Slot122RegularSpinLineAction(
                _reelEngines,
                _responseHolder.SubViewReels,
                _responseHolder.SubWinLines,
                _slotParams.MultiLineModels,
                _linesRenderObjects,
                spinConfigs,
                "repeated",
                _multiWildsIndexes,
                _multiBonusIndexes,
                _multiScattersIndexes,
                soundModelFactory.GetWinSound());
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Each engine's stop action also receives the full engine list, the engine index and
            // the IsRegularFreespins flag from slot state.
            var action = Slot122Helper.CreateActicipationAllEnginesSeriesAction(
                _reelEngines,
                _gameConfigs,
                (i, anticipationParameter, forceStopReelsIds) =>
                    new Slot122SlotStopAction(
                        _reelEngines,
                        i,
                        _responseHolder.SubViewReels[i],
                        MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                        _gameConfigs[i].AnticipationConfig,
                        GetRegularSoundModel(),
                        MachineEnvironment.AnticipatorActivator[i],
                        anticipationParameter,
                        forceStopReelsIds,
                        _slotParams.Params[i].WildIcons,
                        MachineEnvironment.SlotState.IsRegularFreespins));

            // Only engine 0's view reels and wild icons decide whether the stop component builds
            // the stop.
            if (!Slot122Helper.CheckFeature(_responseHolder.SubViewReels[0], _slotParams.Params[0].WildIcons))
            {
                return action;
            }

            // The stop component receives the per-engine child actions and the response, not the
            // series that wraps them.
            return _slotStopComponent.GetSlotStopAction(action.ChildActions, r);
        }
    }
}
