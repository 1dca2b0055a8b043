/*
 * Builds the animation sequences for a bonus win and for stopping the slot. The bonus sequence
 * runs three steps in series. First a bonus line action shows the win lines, using the bonus icon
 * indexes from SlotParams. Next, anticipation is stopped on every engine in parallel. Last comes
 * the DisableAnimEngine action of the shared anim-engine component. The slot-stop sequence is
 * delegated to CheeseBurgerHelper, which chains one CheeseBurgerSlotStopAction per active engine.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Stop;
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
    class CheeseBurgerBonusAnimationComponent : MultiEngineBonusAnimationComponent
    {
        /// <summary>
        /// Shared component whose DisableAnimEngine action is appended as the final step of the
        /// bonus sequence.
        /// </summary>
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerBonusAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            return new SeriesAction(
                new BonusLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines, MachineEnvironment.LineModel,
                    MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated", 
                    GetRegularSoundModel().GetWinSound(), MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList()),
                MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, icon => (AbstractIntervalAction)
                    new StopAnticipationAction(_reelEngines[icon], MachineEnvironment.AnticipatorActivator[icon],
                        _gameConfigs[icon].AnticipationConfig)),
                        _animReelEngineComponent.DisableAnimEngine                               
        );
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Each engine gets a spin config resolved by MultiEngineUtils.GetSpinConfig from the
            // current _slotState and that engine's game config.
            return  CheeseBurgerHelper.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (engineIndex, anticipationParameter) =>
                    new CheeseBurgerSlotStopAction(_reelEngines, engineIndex, _responseHolder.SubViewReels[engineIndex], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[engineIndex]), 
                    _gameConfigs[engineIndex].AnticipationConfig, GetRegularSoundModel(), 
                        MachineEnvironment.AnticipatorActivator[engineIndex], anticipationParameter));
        }
    }
}
