/*
 * Builds the slot stop for bonus spins across all reel engines.
 * Slot122Helper.CreateActicipationAllEnginesSeriesAction creates one Slot122SlotStopAction per
 * engine, each with that engine's view reels, spin config, anticipation settings, sounds and wild
 * icons. When Slot122Helper.CheckFeature finds the feature in engine 0's view reels, the resulting
 * child actions go to the shared Slot122SlotStopComponent, which builds the final stop. Otherwise
 * the series is returned unchanged.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot122.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Animations
{
    internal class Slot122BonusSpinAnimationComponent : MultiEngineBonusAnimationComponent
    {
        private readonly Slot122SlotStopComponent _slotStopComponent;

        public Slot122BonusSpinAnimationComponent(Slot122SlotStopComponent slotStopComponent)
        {
            _slotStopComponent = slotStopComponent;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // The helper supplies each engine index with its anticipation parameter and the ids of
            // reels to force-stop.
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

            // Only engine 0's view reels and wild icons are checked, and the result decides the
            // path for all engines.
            if (!Slot122Helper.CheckFeature(_responseHolder.SubViewReels[0], _slotParams.Params[0].WildIcons))
            {
                return action;
            }

            return _slotStopComponent.GetSlotStopAction(action.ChildActions, r);
        }
    }
}
