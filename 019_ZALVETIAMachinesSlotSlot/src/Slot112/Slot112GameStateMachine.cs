/*
 * Extends the respins state machine with a SilentRespin state. The state can be entered from Stop,
 * InitGame and Scatter, and it leads back to Stop. Each new transition is given the shared
 * ResponseHolder, so they all check the same current and previous responses. Responses fetched
 * outside the normal spin flow come in through PostResponseEvent, which updates that holder before
 * posting the event the transitions react to.
 */
using Evtero;
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot112.Transitions;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot112 {
    internal class Slot112GameStateMachine<TResponse> : RespinsStateMachine<TResponse> where TResponse : SpinResponse {

        public ResponseState<TResponse> SilentRespin { get; private set; }

        public StopToSilentRespin<TResponse> StopToSilentRespin { get; private set; }
        public SilentRespinToStop<TResponse> SilentRespinToStop { get; private set; }

        public InitToSilentRespin<TResponse> InitToSilentRespin { get; private set; }

        public ScatterToSilentRespin<TResponse> ScatterToSilentRespin { get; private set; }

        public Slot112GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor) {
        }

        protected override void CreateStates() {
            base.CreateStates();
            // The state must exist before CreateTransitions runs, because the new transitions use
            // it as their source or target.
            SilentRespin = CreateState("SilentRespin");
        }

        protected override void CreateTransitions() {

            base.CreateTransitions();

            StopToSilentRespin = new StopToSilentRespin<TResponse>(SilentRespin, ResponseHolder);
            Stop.AddTransition(StopToSilentRespin);

            SilentRespinToStop = new SilentRespinToStop<TResponse>(Stop, ResponseHolder);
            SilentRespin.AddTransition(SilentRespinToStop);

            InitToSilentRespin = new InitToSilentRespin<TResponse>(SilentRespin, ResponseHolder);
            InitGame.AddTransition(InitToSilentRespin);

            ScatterToSilentRespin = new ScatterToSilentRespin<TResponse>(SilentRespin, ResponseHolder);
            Scatter.AddTransition(ScatterToSilentRespin);
        }

        public void PostResponseEvent(TResponse response) {
            // The holder is updated before the event is posted, so any transition that reads
            // ResponseHolder sees the new response, and the old one stays available as
            // PreviousResponse.
            ResponseHolder.PreviousResponse = ResponseHolder.CurrentResponse;
            ResponseHolder.CurrentResponse = null;
            ResponseHolder.CurrentResponse = response;
            Stm.Start();
            PostEvent(new ResponseEvent<TResponse>(response));
        }

    }

}
