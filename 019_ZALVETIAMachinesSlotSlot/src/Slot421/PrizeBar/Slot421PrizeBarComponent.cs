/*
 * Connects the prize bar controller to the game's lifecycle. Initialization creates the carts and
 * marks a data refresh as pending. Subscribing hooks the slot-started event to move the bar, entry
 * to "Idle" to apply a pending refresh, exit from "EndOfFreeSpins" to repopulate the carts, and
 * bet changes. A bet change in Idle refreshes the carts at once. A bet change in any other state
 * sets _betChangePending, so the refresh waits until Idle is next entered.
 */
using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot421.Events;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using Evtero.Ext;
using Evtero.Fsm;
using Slots.Common.StagesBase;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarComponent : SlotComponent, Slots.Common.IListener<Slot421Events.SlotStarted>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(Slot421PrizeBarComponent));

        private readonly Slot421PrizeBarController _prizeBarController;
        private readonly ISlot421BetProvider _betProvider;
        private readonly IStageHolder _stageHolder;
        private readonly IGameStateMachine _stateMachine;

        /// <summary>
        /// True after initialization and after a bet change that could not be applied in Idle;
        /// cleared when Idle is entered or when a bet change is handled in Idle.
        /// </summary>
        private bool _betChangePending;
        private BaseState _idleState;
        private BaseState _endOfFreeSpinsState;

        public Slot421PrizeBarComponent(
            Slot421PrizeBarController prizeBarController,
            IStageHolder stageHolder,
            IGameStateMachine stateMachine,
            ISlot421BetProvider betProvider)
        {
            _prizeBarController = prizeBarController;
            _stageHolder = stageHolder;
            _stateMachine = stateMachine;
            _betProvider = betProvider;
        }

        public override async Task InitializeAsync(CancellationToken token)
        {
            await base.InitializeAsync(token);
            await _prizeBarController.InitializeCartsAsync(token);
            // Starts pending, so the first entry into Idle asks the controller to refresh before
            // the next move.
            _betChangePending = true;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            MachineEnvironment.EventAggregator.AddListener(this);

            // Both named states must exist, because the returned states are dereferenced at once.
            _idleState = _stateMachine.GetState<BaseState>("Idle");
            _idleState.Entered += OnIdleStateEntered;

            _endOfFreeSpinsState = _stateMachine.GetState<BaseState>("EndOfFreeSpins");
            // Attached to the Exited event, so the carts are repopulated when the
            // end-of-free-spins state is left.
            _endOfFreeSpinsState.Exited += OnEndOfFreeSpinsStateEntered;

            _betProvider.OnBetChanged += HandleBetChanged;
        }

        /// <summary>
        /// Being async void, this handler catches everything itself: cancellation of the stage is
        /// ignored and other errors are only logged.
        /// </summary>
        private async void OnEndOfFreeSpinsStateEntered()
        {
            try
            {
                var token = _stageHolder.CurrentStage.StageCancellationToken;
                await _prizeBarController.UpdateSpinCartsPrizesAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error($"Error in {nameof(Slot421PrizeBarComponent)} while handling BetEvents.BetChanged", e);
            }
        }

        private void OnIdleStateEntered()
        {
            if (_betChangePending)
            {
                _betChangePending = false;
                // Only sets a flag on the controller; the data is rebuilt at the start of the next
                // MovePrizeBarAsync.
                _prizeBarController.UpdateData();
            }
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);

            // The null checks let Unsubscribe run even when Subscribe did not get as far as
            // looking up the states.
            if (_idleState != null)
            {
                _idleState.Entered -= OnIdleStateEntered;
            }

            if (_endOfFreeSpinsState != null)
            {
                _endOfFreeSpinsState.Exited -= OnEndOfFreeSpinsStateEntered;
            }

            if (_betProvider != null)
            {
                _betProvider.OnBetChanged -= HandleBetChanged;
            }

            base.Unsubscribe();
        }

        public async void Handle(Slot421Events.SlotStarted message)
        {
            try
            {
                // Uses the current stage's token, so the move ends if that stage is cancelled.
                var token = _stageHolder.CurrentStage.StageCancellationToken;
                await _prizeBarController.MovePrizeBarAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error($"Error in {nameof(Slot421PrizeBarComponent)} while handling Slot421Events.SlotStarted", e);
            }
        }

        private async void HandleBetChanged(long newBet)
        {
            try
            {
                // In Idle the carts are refreshed now, and UpdateData then sets the controller
                // flag again, after the refresh has cleared it. As a result, the next move
                // refreshes once more.
                if (_stateMachine.GetActiveState().Id == "Idle")
                {
                    var token = _stageHolder.CurrentStage.StageCancellationToken;
                    await _prizeBarController.UpdateSpinCartsPrizesAsync(token);
                    _prizeBarController.UpdateData();
                    _betChangePending = false;

                    return;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error($"Error in {nameof(Slot421PrizeBarComponent)} while handling BetEvents.BetChanged", e);
            }

            // Reached when the state is not Idle, and also after a cancellation or an error, so a
            // failed refresh is retried on the next Idle entry.
            _betChangePending = true;
        }
    }
}
