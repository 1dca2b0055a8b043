/*
 * Connects a scatter-pay component to the game state machine. When the Scatter state is entered
 * with a "PAYING" response, it stores that response's win and starts the scatter on its view
 * reels. Wins reported at the end of the scatter are added to the stored amount. Resume then sends
 * the closing messages, resumes the machine and reports the total.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot123 {

    #region

    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using Evtero.Fsm;

    #endregion

    internal class Slot123ScatterPayStateMachineComponent : ScatterPayComponent {

        private GameStateMachine<SpinResponse> _gameStateMachine;
        private long _totalWin;

        public Slot123ScatterPayStateMachineComponent(ScatterType scatterType, FooterComponent footerComponent) : base(scatterType, footerComponent) {}

        void OnStartScatter() {
            // Other scatter types start nothing here and leave _totalWin as it was.
            if (_gameStateMachine.Scatter.CurrentResponse.ScatterType != "PAYING") {
                return;
            }

            // Assigned rather than added, so each paying scatter begins from the response's
            // amount: 500 here plus 200 reported at the end gives 700.
            _totalWin = _gameStateMachine.Scatter.CurrentResponse.WinAmount;
            OnStartScatter(_gameStateMachine.Scatter.CurrentResponse.ViewReels);
        }

        protected override void OnEndScatterNotification(long totalWin, ReelsEngine.Awaiter awaiter) {
            base.OnEndScatterNotification(totalWin, awaiter);
            _totalWin += totalWin;
        }

        protected override void InitializeGame(LoadContext context) {
            _gameStateMachine = ((GameEnvironment)context.GameEnvironment).GetGameStateMachine<GameStateMachine<SpinResponse>>();
            ((AbstractState)_gameStateMachine.Scatter).Entered += OnStartScatter;
        }

        protected override void DeInitializeGame(LoadContext context) {
            ((AbstractState)_gameStateMachine.Scatter).Entered -= OnStartScatter;
        }

        protected override void Resume() {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            // The Win message follows the resume and carries the amount gathered since the last
            // paying scatter began.
            _gameStateMachine.Resume();
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(_totalWin));
        }
    }
}
