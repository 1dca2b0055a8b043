using ZALVETIA.Machines.Slot.Etokens;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet
{
    internal class Slot182GameLogicComponent : AutoSpinAnimationComponent
    {
        /// <summary>
        /// True when the balance covers the minimum but not the full current bet, as in 50 coins
        /// against a minimum of 10 and a total of 100.
        /// </summary>
        private bool WillBetDecrease
        {
            get
            {
                return this._gameSession.CurrentCoins >= this._gameFeatureManager.MinFeatureValue &&
                       this._gameSession.CurrentCoins < this._gameFeatureManager.TotalFeatureValue;
            }
        }
        public Slot182GameLogicComponent(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public override void Handle(MaxLinesPressed message)
        {
            var action = new System.Action(() =>
            {
                if (_gameStateMachine.ActiveStateIs("Stop"))
                {
                    MachineEnvironment.EventAggregator.SendMessageAsync<StopPressed>();
                    return;
                }
                var maxLines = !_gameStateMachine.ActiveStateIs(ReelsStates.FreeSpin);
                OnSpin(maxLines);
            });

            // Already at maximum bet, so max-lines spins without any confirmation.
            if (this._gameFeatureManager.TotalFeatureValue == this._gameFeatureManager.MaxFeatureValue)
            {
                action();
                return;
            }

            // Outside the Stop state and free spins the max-lines press must be confirmed;
            // otherwise it is ignored.
            if (!_gameStateMachine.ActiveStateIs("Stop") && !MachineEnvironment.Footer.IsFreeSpins)
            {
                SendChangeBetEvent(action);
            }
        }

        protected override void OnSpin(bool maxLines = false)
        {
            var action = new System.Action(() => { base.OnSpin(maxLines); });
            // A spin the balance cannot fully cover would lower the bet, so it goes through
            // confirmation first.
            if (WillBetDecrease)
            {
                SendChangeBetEvent(action);
                return;
            }

            action();
        }

        private void SendChangeBetEvent(System.Action action)
        {
            var eventObject = new Slot182Events.ChangeBet
            {
                ChangeBetAction = action
            };
            MachineEnvironment.EventAggregator.SendMessage(eventObject);
        }

        private void DoAfterBetChange()
        {
            if (_gameStateMachine.ActiveStateIs("Stop"))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<StopPressed>();
                return;
            }

            var maxLines = !_gameStateMachine.ActiveStateIs(ReelsStates.FreeSpin);
            OnSpin(maxLines);
        }
    }
}
