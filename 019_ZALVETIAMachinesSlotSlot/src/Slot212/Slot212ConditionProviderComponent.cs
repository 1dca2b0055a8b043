/*
 * Registers the named conditions that the machine's components later look up by string: jackpot
 * value conditions, a free-spins check, a dance-board event-count condition and a start-popup
 * condition.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using ProgressiveState = Slots.Common.API.Model.Machine.ProgressiveState;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212ConditionProviderComponent : ConditionProviderComponent
    {
        protected override void RegisterProviders(IConditionProvider provider)
        {
            // Slot212JackpotDataProvider fetches these two keys by name when it initializes, so
            // they have to be registered before that happens.
            provider.RegisterCondition("JackpotUpdate", new ValueCondition<SpinResponse, int>(false));
            provider.RegisterCondition("JackpotWin", new ValueCondition<ProgressiveState>(true));
            
            // One instance, built over the game state machine's response provider, backs both
            // "ProgressUpdate" and the spin-button key.
            var isFreeSpin = new IsFreeSpins<SpinResponse>(new GameStateMachineResponseProvider<SpinResponse>(GameStateMachine));

            provider.RegisterCondition("ProgressUpdate", isFreeSpin);

            provider.RegisterCondition(Slot212Constants.DisableSpinButtonCondition, isFreeSpin);

            provider.RegisterCondition(Slot212Constants.DanceBoardEventsHandledCondition, new Slot212DanceBoardEventsCountCondition(
                MachineEnvironment.EventAggregator));

            provider.RegisterCondition("ShowStartPopup", new Slot212StartPopupCondition());
        }
    }
}
