/*
 * Builds the scatter-win and slot-stop sequences for the multi-engine slot. The scatter sequence
 * plays the scatter line action with the regular spin config and regular sounds, then runs the
 * shared component's DisableAnimEngine action. The slot stop chains one CheeseBurgerSlotStopAction
 * per active engine through CheeseBurgerHelper.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero;
using ReelsEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot107.Animations
{
    using ReelsEngine.BaseGame.ReelNetAPI;
    class CheeseBurgerScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerScatterAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            // The scatter icon indexes from SlotParams are passed so the line action can pick out
            // the scatter symbols.
            return new SeriesAction(
           new ScatterLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines, MachineEnvironment.LineModel,
            MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
            GetRegularSoundModel().GetWinSound(), GetRegularSoundModel().GetStartSpinSound(), MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList()),
            _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // Each engine gets its own stop action, with the anticipation parameter that the
            // helper shares across all of them.
            return CheeseBurgerHelper.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (engineIndex, anticipationParameter) =>
                    new CheeseBurgerSlotStopAction(_reelEngines, engineIndex, _responseHolder.SubViewReels[engineIndex], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[engineIndex]), 
                    _gameConfigs[engineIndex].AnticipationConfig, GetRegularSoundModel(), 
                        MachineEnvironment.AnticipatorActivator[engineIndex], anticipationParameter));
        }
    }
}
