/*
 * Free-spin animations for all reel engines. Spin starts run in parallel, one
 * Slot122StartParallelSpinAction per engine with the free-spin start sound and each engine's
 * FreeSpinConfig. The slot stop is a series of Slot122SlotStopAction objects from
 * Slot122Helper.CreateActicipationAllEnginesSeriesAction. It is handed to the shared
 * Slot122SlotStopComponent when CheckFeature finds the feature on engine 0. Scatter wins play one
 * Slot122ScatterLineAction per engine in parallel.
 */
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot122.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Animations
{
    internal class Slot122FreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly Slot122SlotStopComponent _slotStopComponent;

        public Slot122FreeSpinAnimationComponent(Slot122SlotStopComponent slotStopComponent)
        {
            _slotStopComponent = slotStopComponent;
        }

        /// <summary>
        /// The spinConfig argument is not used; each engine takes its own FreeSpinConfig instead.
        /// </summary>
        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(
                _reelEngines,
                i => new Slot122StartParallelSpinAction(
                    _reelEngines[i],
                    MachineEnvironment.AnticipatorActivator[i],
                    _gameConfigs[i].AnticipationConfig,
                    _linesRenderObjects[i],
                    MachineEnvironment.FreeSpinSoundModel.GetStartSpinSound(),
                    _gameConfigs[i].FreeSpinConfig));
        }

        /// <summary>
        /// Unlike the regular and scatter components, each engine here uses its FreeSpinConfig and
        /// the sound model passed in, not the spin config chosen from slot state or the regular
        /// sound model.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(
            SpinResponse response,
            ISpinConfig spinConfig,
            IReelSoundModel soundModel)
        {
            var action = Slot122Helper.CreateActicipationAllEnginesSeriesAction(
                _reelEngines,
                _gameConfigs,
                (i, anticipationParameter, forceStopReelsIds) =>
                    new Slot122SlotStopAction(
                        _reelEngines,
                        i,
                        _responseHolder.SubViewReels[i],
                        _gameConfigs[i].FreeSpinConfig,
                        _gameConfigs[i].AnticipationConfig,
                        soundModel,
                        MachineEnvironment.AnticipatorActivator[i],
                        anticipationParameter,
                        forceStopReelsIds,
                        _slotParams.Params[i].WildIcons,
                        MachineEnvironment.SlotState.IsRegularFreespins));

            // The feature check looks only at engine 0. If it passes, the per-engine child
            // actions, not the series, are given to the stop component together with the response.
            if (!Slot122Helper.CheckFeature(_responseHolder.SubViewReels[0], _slotParams.Params[0].WildIcons))
            {
                return action;
            }

            return _slotStopComponent.GetSlotStopAction(action.ChildActions, response);
        }

        /// <summary>
        /// The scatter action takes the regular sound model's win and start-spin sounds and the
        /// engine's scatter icon indexes. It uses the "repeated" animation with the free-spin
        /// config.
        /// </summary>
        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse r)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(
                _reelEngines,
                i => new Slot122ScatterLineAction(
                    _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    _responseHolder.SubWinLines[i],
                    _slotParams.MultiLineModels[i],
                    _linesRenderObjects[i],
                    _gameConfigs[i].FreeSpinConfig,
                    "repeated",
                    GetRegularSoundModel().GetWinSound(),
                    GetRegularSoundModel().GetStartSpinSound(),
                    _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex)));
        }
    }
}
