/*
 * Builds the regular-spin line, auto-spin and slot-stop sequences for the multi-engine slot. It
 * also keeps a read-only list of the engines other than the anim engine. Only the regular line
 * animation switches the anim engine on before its win lines and off after them. The auto-spin
 * animation only switches it off. The slot stop is built through CheeseBurgerHelper, the same way
 * as in the other animation components.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero;
using ReelsEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot107.Animations
{
    class CheeseBurgerRegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        private readonly CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;
        /// <summary>
        /// Holds every engine except the one at CheeseBurgerHelper.ANIM_ENGINE_INDEX. With engines
        /// 0 to 3 it holds engines 0, 1 and 2, in that order.
        /// </summary>
        private ReadOnlyCollection<ReelEngine> _rotationEngines;
            
        public CheeseBurgerRegularSpinAnimationComponent(CheeseBurgerAnimReelEngineComponent animReelEngineComponent)
        {
            _animReelEngineComponent = animReelEngineComponent;
        }

        public override void Initialize()
        {
            // The cast requires MachineEnvironment to be a MultiEngineMachineEnvironment; any
            // other type throws InvalidCastException.
            var reelEngines = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines;
            _rotationEngines = new ReadOnlyCollection<ReelEngine>(reelEngines.Where((t, i) => i != CheeseBurgerHelper.ANIM_ENGINE_INDEX).ToList<ReelEngine>());
            // The rotation list is filled before base initialization runs.
            base.Initialize();
        }

        protected ReadOnlyCollection<ReelEngine> RotationReelEngines
        {
            get
            {
                return _rotationEngines;
            }
        }

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // EnableAnimEngine and DisableAnimEngine bracket the line action, so the anim engine
            // is active only while the regular win lines play.
            return new SeriesAction(_animReelEngineComponent.EnableAnimEngine,
                new RegularSpinLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines, MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
                _wildsIconsIndexes, _bonusIconsIndexes, _scatterIconsIndexes, soundModelFactory.GetWinSound()), _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // Auto-spin wins take their spin config from the main game config's FreeSpinConfig
            // rather than from a per-engine config.
            return new SeriesAction(new AutoSpinLineAction(MachineEnvironment.ReelEngine, response.WinLines, MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject, MachineEnvironment.GameConfig.FreeSpinConfig, soundModelFactory.GetWinSound()), _animReelEngineComponent.DisableAnimEngine);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // The spin config is resolved per engine from _slotState, as in the bonus and scatter
            // components.
            return CheeseBurgerHelper.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (engineIndex, anticipationParameter) =>
                    new CheeseBurgerSlotStopAction(_reelEngines, engineIndex, _responseHolder.SubViewReels[engineIndex], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[engineIndex]), 
                    _gameConfigs[engineIndex].AnticipationConfig, GetRegularSoundModel(), 
                        MachineEnvironment.AnticipatorActivator[engineIndex], anticipationParameter));
        }
    }
}
