/*
 * Builds the free-spin versions of the line, scatter and slot-stop sequences for the multi-engine
 * slot. The line and scatter sequences each run their win-line action and then the
 * DisableAnimEngine action of the shared anim-engine component. The slot stop goes through
 * CheeseBurgerHelper, which builds one CheeseBurgerSlotStopAction per active engine.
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
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot107.Animations
{
    class CheeseBurgerFreeSpinsAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        public CheeseBurgerFreeSpinsAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            // Free-spin line wins use the spinConfig passed in by the base class and the win sound
            // of the free-spin sound model.
            return new SeriesAction(new FreeSpinLineAction(MachineEnvironment.ReelEngine, response.WinLines, MachineEnvironment.LineModel,
                                MachineEnvironment.LineRenderObject, spinConfig, MachineEnvironment.FreeSpinSoundModel.GetWinSound()),
                                _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            // The scatter line action uses the regular spin config and the regular sound model,
            // including its start-spin sound, even though it belongs to the free-spin component.
            return new SeriesAction(
                new ScatterLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines, MachineEnvironment.LineModel,
                        MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated", GetRegularSoundModel().GetWinSound(), GetRegularSoundModel().GetStartSpinSound(),
                        MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList()),
                _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Unlike the regular-spin stop, each engine takes its own FreeSpinConfig directly, and
            // every engine uses the caller-supplied soundModel rather than the regular one.
            return CheeseBurgerHelper.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (engineIndex, anticipationParameter) =>
                    new CheeseBurgerSlotStopAction(_reelEngines, engineIndex, _responseHolder.SubViewReels[engineIndex],
                    _gameConfigs[engineIndex].FreeSpinConfig, _gameConfigs[engineIndex].AnticipationConfig,
                    soundModel, MachineEnvironment.AnticipatorActivator[engineIndex], anticipationParameter));
        }
    }
}
