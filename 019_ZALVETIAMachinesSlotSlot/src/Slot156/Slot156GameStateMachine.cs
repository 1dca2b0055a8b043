/*
 * Slot156 game state machine that adds a LongFreeSpin state and two transitions around it.
 * MakeRequest moves to LongFreeSpin when a free-spin run has just ended, and LongFreeSpin then
 * moves on to Stop. Both transitions are exposed so components can attach animations to them.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    /// <summary>
    /// This state machine introduces state and transitions for my anim component
    /// </summary>
    internal class Slot156GameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        public ResponseState<TResponse> LongFreeSpin { get; private set; }

        public MakeRequestToLongFreeSpin<TResponse> MakeRequestToLongFreeSpin { get; private set; }

        public LongFreeSpinToStop<TResponse> LongFreeSpinToStop { get; private set; }

        public Slot156GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
            : base(pulse, spinRequestor)
        {
        }

        protected override void CreateStates()
        {
            base.CreateStates();
            LongFreeSpin = CreateState("LongFreeSpin");
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();
            // Both transitions read responses through the machine's shared ResponseHolder.
            MakeRequestToLongFreeSpin = new MakeRequestToLongFreeSpin<TResponse>(LongFreeSpin, ResponseHolder);
            MakeRequest.AddTransition(MakeRequestToLongFreeSpin);
            // Slot156FreespinAnimationComponent attaches its stop animation to this property.
            LongFreeSpinToStop = new LongFreeSpinToStop<TResponse>(Stop, ResponseHolder);
            LongFreeSpin.AddTransition(LongFreeSpinToStop);
        }
    }
}
