/*
 * Drives the footer from the slot's game state machine, on top of the reel events the base
 * component already handles. Subscribe hooks handlers onto the machine's states and Unsubscribe
 * removes them. Asking for a spin clears the win and makes the footer busy, Stop turns the button
 * to stop, and Idle returns it to spin. Free-spin states switch free-spins mode on and update the
 * counter. The footer is a TFooter, which must have a public (bool, IEventAggregator) constructor
 * or Activator.CreateInstance throws.
 */
using System;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// A footer that follows the game state machine: its win is cleared and its button turns to stop as a spin is
    /// asked for, it is idle again when the slot is, and it is in free spins mode while they run. The footer it makes
    /// is a TFooter (made with the auto-spin flag and the event aggregator).
    /// </summary>
    public class FooterWithGameStateMachine<TFooter> : FooterComponent
        where TFooter : SpinStopFooter
    {
        public FooterWithGameStateMachine()
        {
        }

        public FooterWithGameStateMachine(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams)
            : base(eventAggregator, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams)
        {
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // The auto-spin flag is passed as a bool read once at load, whereas the base component
            // passes a function that is read on each use.
            return PostConstructionFactory.Create(
                () => (TFooter)Activator.CreateInstance(typeof(TFooter), context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator),
                footerScene);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Without a state machine, only the base component's reel-event listeners move the
            // footer.
            if (GameStateMachine == null)
            {
                return;
            }
            // MakeRequest is hooked on entering while the other states are hooked on entered.
            GameStateMachine.MakeRequest.ParamedEntering += OnMakeRequest;
            GameStateMachine.Stop.ParamedEntered += OnStop;
            GameStateMachine.Idle.ParamedEntered += OnIdle;
            // Three states share one handler, so starting, continuing or recovering free spins all
            // put the footer in free-spins mode.
            GameStateMachine.BeginFreeSpins.ParamedEntered += OnFreeSpins;
            GameStateMachine.FreeSpin.ParamedEntered += OnFreeSpins;
            GameStateMachine.FreeSpinRecovery.ParamedEntered += OnFreeSpins;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndOfFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                // Each handler is removed exactly as it was added, so subscribing again later does
                // not double the calls.
                GameStateMachine.MakeRequest.ParamedEntering -= OnMakeRequest;
                GameStateMachine.Stop.ParamedEntered -= OnStop;
                GameStateMachine.Idle.ParamedEntered -= OnIdle;
                GameStateMachine.BeginFreeSpins.ParamedEntered -= OnFreeSpins;
                GameStateMachine.FreeSpin.ParamedEntered -= OnFreeSpins;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= OnFreeSpins;
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndOfFreeSpins;
            }
            base.Unsubscribe();
        }

        protected virtual void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            // In free spins the win is kept, so the footer goes on showing the running total.
            if (!_footer.IsFreeSpins)
            {
                _footer.ResetWin();
            }
            _footer.ToBusySpin();
        }

        protected virtual void OnStop(SpinResponse current, SpinResponse previous)
        {
            _footer.ToBusyStop();
        }

        protected virtual void OnIdle(SpinResponse current, SpinResponse previous)
        {
            // While SkipIdle is set, the footer stays busy until a feature clears it.
            if (!SkipIdle)
            {
                _footer.ToIdleSpin();
            }
        }

        protected virtual void OnFreeSpins(SpinResponse current, SpinResponse previous)
        {
            _footer.SetFreeSpinMode(true);
            // With no response, the mode still switches on but the counter keeps its last value.
            if (current != null)
            {
                _footer.SetFreeSpinsCounter(current.CurrentFreeSpins);
            }
        }

        protected virtual void OnEndOfFreeSpins(SpinResponse current, SpinResponse previous)
        {
            // In SpinStopFooter, leaving free-spins mode re-enables the bet buttons unless a spin
            // or another mode still holds them.
            _footer.SetFreeSpinMode(false);
        }
    }

    /// <summary>The game-state-machine footer with the plain footer.</summary>
    public class FooterWithGameStateMachine : FooterWithGameStateMachine<SpinStopFooter>
    {
    }
}
