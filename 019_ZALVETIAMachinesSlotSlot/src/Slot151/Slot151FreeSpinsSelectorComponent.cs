/*
 * Runs this slot's scatter pick with a seven-button Slot151ScatterPopup and then starts free
 * spins. It listens on the event aggregator for StateChanged messages and keeps the latest Active
 * flag. That bool is copied into each popup when the popup is created, so a later change does not
 * reach a popup that is already open.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2;
using ZALVETIA.Machines.Slot.Events.FeatureBlastEvents;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.Slot.Slot151.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    internal class Slot151FreeSpinsSelectorComponent :
        ScatterGameSelectorComponent,
        IListener<StateChanged>
    {
        private readonly Slot151Config _slotConfig;

        public Slot151FreeSpinsSelectorComponent(Slot151Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        private bool _isFeatureBlastActive;

        protected override IScatterPopup CreateScatterPopup()
        {
            var popupDto = new ScatterPopupConfigurationDto
            {
                ButtonCount = 7
            };
            // The total feature value is passed as the popup's totalBet argument.
            var popup = new Slot151ScatterPopup(_scatterGameRequest,
                MachineEnvironment.ResourceFactory,
                _gameFeatureManager.TotalFeatureValue,
                popupDto,
                MachineEnvironment.CancellationTokenSource,
                _slotConfig,
                _isFeatureBlastActive,
                MachineEnvironment.SlotParams.SceneVersion);
            return popup;
        }

        protected override void OnFinished(GameSelected gameSelected)
        {
            // The pending task is completed before the type check, so whoever awaits it is
            // released even when the check throws.
            _taskCompletionSource?.TrySetResult(true);
            if (gameSelected.Type != FeaturedType.FreeSpins)
            {
                throw new System.InvalidOperationException("Only FreeSpins game type allowed!");
            }
            // The scatter state's current response is passed on to StartFreeSpins as the selected
            // game.
            var selectedGame = GameStateMachine.Scatter.CurrentResponse;
            StartFreeSpins(gameSelected, selectedGame);
        }

        public void Handle(StateChanged message)
        {
            _isFeatureBlastActive = message.Active;
        }
    }
}
