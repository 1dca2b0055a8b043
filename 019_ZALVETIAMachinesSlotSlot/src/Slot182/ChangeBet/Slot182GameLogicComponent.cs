/*
 * Holds spin and max-lines presses behind a ChangeBet event whose action performs the real spin,
 * so a receiver can run that action after confirming. A max-lines press goes straight through when
 * TotalFeatureValue already equals MaxFeatureValue, in the Stop state, or during free spins.
 * OnSpinAsync defers only while WillBetDecrease holds. The deferred max-lines action either sends
 * StopPressed in the Stop state or spins, at max lines outside free spins.
 */
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet
{
    internal class Slot182GameLogicComponent : AutoSpinAnimationComponent
    {
        /// <summary>
        /// True when coins are at least MinFeatureValue and below TotalFeatureValue: with a minimum
        /// of 100 and a total of 500, 300 coins gives true and 500 gives false.
        /// </summary>
        private bool WillBetDecrease
        {
            get
            {
                return GameSession.CurrentCoins >= GameFeatureManager.MinFeatureValue &&
                       GameSession.CurrentCoins < GameFeatureManager.TotalFeatureValue;
            }
        }
        public Slot182GameLogicComponent(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public override void Handle(MaxLinesPressed message)
        {
            // The state is checked again when the action runs, which may be later than the press
            // if the action went through the event.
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

            if (GameFeatureManager.TotalFeatureValue == GameFeatureManager.MaxFeatureValue)
            {
                action();
                return;
            }

            // Outside the Stop state and free spins the max-lines press must be confirmed;
            // otherwise it runs directly.
            if (!_gameStateMachine.ActiveStateIs("Stop") && !MachineEnvironment.Footer.IsFreeSpins)
            {
                SendChangeBetEvent(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>Spins, at max lines first when asked.</summary>
        private void OnSpin(bool maxLines = false)
        {
            if (maxLines)
                base.Handle(new MaxLinesPressed());
            else
                Handle(new SpinPressed());
        }

        protected override Task OnSpinAsync(CancellationToken token)
        {
            if (WillBetDecrease)
            {
                // The returned task completes at once; the base spin starts only when the event's
                // action is invoked, and its task is discarded.
                SendChangeBetEvent(() => { _ = base.OnSpinAsync(token); });
                return Task.CompletedTask;
            }

            return base.OnSpinAsync(token);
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
