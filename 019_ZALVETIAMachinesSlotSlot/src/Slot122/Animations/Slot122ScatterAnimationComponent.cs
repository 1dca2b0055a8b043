/*
 * Scatter-win animations for all reel engines. Scatter lines play in parallel, one
 * Slot122ScatterLineAction per engine, with that engine's view reels, win lines, line model,
 * renderer, spin config and scatter icon indexes. The slot stop follows the same pattern as the
 * other Slot122 spin components. A per-engine series of Slot122SlotStopAction objects is returned
 * as is, unless CheckFeature on engine 0 sends its child actions to the shared
 * Slot122SlotStopComponent.
 */
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using ZALVETIA.Machines.Slot.Slot.Slot122.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Animations
{
    internal class Slot122ScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        private readonly Slot122SlotStopComponent _slotStopComponent;

        public Slot122ScatterAnimationComponent(Slot122SlotStopComponent slotStopComponent)
        {
            _slotStopComponent = slotStopComponent;
        }

        /// <summary>
        /// The regular sound model supplies both the win sound and the start-spin sound. Scatter
        /// icons are reduced to their IconIndex values.
        /// </summary>
        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(
                _reelEngines,
                i => new Slot122ScatterLineAction(
                    _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    _responseHolder.SubWinLines[i],
                    _slotParams.MultiLineModels[i],
                    _linesRenderObjects[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                    "repeated",
                    GetRegularSoundModel().GetWinSound(),
                    GetRegularSoundModel().GetStartSpinSound(),
                    _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex)));
        }

        /// <summary>
        /// The spin config is chosen from slot state per engine, with the regular sound model, as
        /// in the regular-spin component.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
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

            // The check uses engine 0 alone. A true result routes every engine's stop action
            // through the stop component.
            if (!Slot122Helper.CheckFeature(_responseHolder.SubViewReels[0], _slotParams.Params[0].WildIcons))
            {
                return action;
            }

            return _slotStopComponent.GetSlotStopAction(action.ChildActions, response);
        }
    }
}
