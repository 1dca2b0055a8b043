/*
 * Runs the Slot158 progressive bonus as a popup and waits until the player has made a choice. The
 * state machine's InitGame and Stop entries record the popup's show state and back button name
 * from the response's miniGameId. Run creates the popup, sends ShowProgressPopup with that state
 * and a fresh completion source, and then awaits it. When the popup reports Finished, OnFinished
 * completes the source and sends one follow-up event that matches the selected feature type.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using System;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
    using ZALVETIA.Machines.Slot.Components.ProgressPanel;
    using ZALVETIA.Machines.Slot.ScatterGameSelector;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using Evtero.Scene.V2;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Slots.Common;
    using Slots.Common.API.Model.Machine;

    internal partial class Slot158ProgressBonus : SlotBonus
    {
        /// <summary>
        /// Both patterns take the miniGameId. For id 3 they give "back_button3" and "show3".
        /// </summary>
        private const string StartButtonNamePattern = "back_button{0}";
        private const string PopupCustomStatePattern = "show{0}";

        private TaskCompletionSource<bool> _taskCompletionSource;
        private GameStateMachine<SpinResponse> _stateMachine;
        private string _customShowState;
        private string _customBackButtonName;

        public Slot158ProgressBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public override void Initialize(EnvironmentComponents.MachineEnvironment machineEnvironment)
        {
            base.Initialize(machineEnvironment);
            _stateMachine = ((GameEnvironment)machineEnvironment).GetGameStateMachine<GameStateMachine<SpinResponse>>();
            // Stop refreshes the names after every spin, and InitGame covers the state the game
            // loads with.
            _stateMachine.Stop.ParamedEntered += OnStop;
            _stateMachine.InitGame.ParamedEntered += OnInit;
        }

        private void OnInit(SpinResponse current, SpinResponse previous)
        {
            // OnInit removes its own handler, so only the first InitGame entry updates the names.
            // Later updates come from Stop alone.
            _stateMachine.InitGame.ParamedEntered -= OnInit;
            OnStop(current, previous);
        }

        private void OnStop(SpinResponse current, SpinResponse previous)
        {
            _customShowState = string.Format(PopupCustomStatePattern, current.miniGameId);
            _customBackButtonName = string.Format(StartButtonNamePattern, current.miniGameId);
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            await ShowPopupAsync(spinResult);
            return new SlotBonusResult();
        }

        private async Task ShowPopupAsync(SpinResult spinResult)
        {
            // A new source is made for each run, so OnFinished always completes the source of the
            // popup now on screen.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            Slot158ProgressivePopup initialPopup = await CreatePopupAsync(spinResult.minigameId);
            initialPopup.Finished += OnFinished;

            // The show state used here is the one the last InitGame or Stop entry recorded.
            // Neither name is set before one of those states has been entered.
            var showProgressPopup = new Slot158Events.ShowProgressPopup(initialPopup.Scene as SceneObject, _customShowState, _taskCompletionSource);
            _eventAggregator.SendMessage(showProgressPopup);
            // Run returns only after OnFinished has set this result.
            await _taskCompletionSource.Task;
        }

        private void OnFinished(GameSelected gameSelected)
        {
            // The awaiting Run is released before the follow-up event is sent. TrySetResult makes
            // a repeated Finished harmless.
            _taskCompletionSource?.TrySetResult(true);
            switch (gameSelected.Type)
            {
                case FeaturedType.Bonus:
                    var startBonus = new Slot158Events.StartBonusGame(gameSelected.SelectedInfo.Id);
                    _eventAggregator.SendMessage(startBonus);
                    break;
                case FeaturedType.FreeSpin:
                    var freeSpin = new Slot158Events.FreeSpinGameStarted(gameSelected);
                    _eventAggregator.SendMessage(freeSpin);
                    break;
                case FeaturedType.Coins:
                    // A coin prize is reported as a Win of the popup's TotalWin, with 0.0 as the
                    // second argument.
                    _eventAggregator.SendMessage(new Events.SlotEvents.Win(gameSelected.TotalWin, 0.0));
                    break;
                case FeaturedType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown featured type");
            }
        }

        public override void Unload()
        {
            if (_stateMachine != null)
            {
                _stateMachine.Stop.ParamedEntered -= OnStop;
                _stateMachine.InitGame.ParamedEntered -= OnInit;
            }
            base.Unload();
        }
    }
}
