/*
 * Adds a respin flow to the base slot game state machine. It creates a Respin request state and a
 * RespinRecovery state after the base states, then wires new transitions between base states and
 * these two after the base transitions exist. CreateStates has to run before CreateTransitions,
 * because several transitions take Respin or RespinRecovery as their target. Every new transition
 * gets the machine's ResponseHolder, so their tests read the same current and previous responses.
 * Respin leads to Stop and Stop can lead back to Respin, while init, free-spin recovery,
 * begin-free-spins and end-of-free-spins reach Respin through RespinRecovery.
 */
using Evtero;
using Evtero.Events;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    class FreeFallGameStateMachine<TResponse> : GameStateMachine<TResponse>
        where TResponse : SpinResponse
    {
        /// <summary>
        /// Request state for respins; FreeFallReelsGame reads its PreviousResponse to build the
        /// bang animation when RespinToStop fires.
        /// </summary>
        public MakeRequest<TResponse> Respin { get; private set; }

        /// <summary>
        /// The only transition this class adds out of RespinRecovery is RespinRecoveryToRespin, so
        /// every recovery path wired below continues into Respin.
        /// </summary>
        public ResponseState<TResponse> RespinRecovery { get; private set; }

        //transitions
        public RegularSpinToRespin<TResponse> RegularSpinToRespin { get; private set; }

        public FreeSpinToRespin<TResponse> FreeSpinToRespin { get; private set; }

        public RespinToStop<TResponse> RespinToStop { get; private set; }

        public EndFreeSpinToRespinRecovery<TResponse> EndFreeSpinToRespinRecovery { get; private set; }

        public RespinRecoveryToRespin<TResponse> RespinRecoveryToRespin { get; private set; }

        public InitToRespinRecovery<TResponse> InitToRespinRecovery { get; private set; }

        public FreespinRecoveryToRespinRecovery<TResponse> FreespinRecoveryToRespinRecovery { get; private set; }

        public StopToEndFreeSpinsWithoutCollapsing<TResponse> StopToEndFreeSpinsWithoutCollapsing { get; private set; }

        public BeginFreeSpinsToRespinRecovery<TResponse> BeginFreeSpinsToRespinRecovery { get; private set; }
        
        public StopToReSpin<TResponse> StopToReSpin { get; private set; }
       
        public FreeFallGameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        { }

        protected override void CreateStates()
        {
            base.CreateStates();
            // Built with the same Stm, SpinRequestor and ResponseHolder as the base request
            // states, so respin responses land in the holder that every transition reads.
            Respin = new MakeRequest<TResponse>(Stm, SpinRequestor, ResponseHolder, "Respin");
            RespinRecovery = CreateState("RespinRecovery");
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();

            // The base StopToEndFreeSpin has its SourceState cleared, and the
            // Stop-to-EndOfFreeSpins link this method adds is StopToEndFreeSpinsWithoutCollapsing,
            // whose test rejects collapsing responses.
            StopToEndFreeSpin.SourceState = null;

            // The win-line animation for this step is attached in
            // FreeFallReelsGame.CreateRegularSpinAnimation.
            RegularSpinToRespin = new RegularSpinToRespin<TResponse>(Respin,ResponseHolder);
            RegularSpin.AddTransition(RegularSpinToRespin);

            FreeSpinToRespin = new FreeSpinToRespin<TResponse>(Respin, ResponseHolder);
            FreeSpin.AddTransition(FreeSpinToRespin);


            RespinToStop = new RespinToStop<TResponse>(Stop,ResponseHolder);
            Respin.AddTransition(RespinToStop);

            // Ending free spins can still go on into a respin by passing through RespinRecovery.
            EndFreeSpinToRespinRecovery = new EndFreeSpinToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            EndOfFreeSpins.AddTransition(EndFreeSpinToRespinRecovery);

            RespinRecoveryToRespin = new RespinRecoveryToRespin<TResponse>(Respin, ResponseHolder);
            RespinRecovery.AddTransition(RespinRecoveryToRespin);

            // Lets a game that is started or restored go from InitGame into the respin flow
            // through RespinRecovery.
            InitToRespinRecovery = new InitToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder); 
            InitGame.AddTransition(InitToRespinRecovery);

            FreespinRecoveryToRespinRecovery = new FreespinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            FreeSpinRecovery.AddTransition(FreespinRecoveryToRespinRecovery);

            // Stop gets two transitions here: this one needs a non-collapsing response with no
            // free spins left after a response that had some, and StopToReSpin targets Respin.
            StopToEndFreeSpinsWithoutCollapsing = new StopToEndFreeSpinsWithoutCollapsing<TResponse>(EndOfFreeSpins, ResponseHolder);
            Stop.AddTransition(StopToEndFreeSpinsWithoutCollapsing);

            StopToReSpin = new StopToReSpin<TResponse>(Respin, ResponseHolder);
            Stop.AddTransition(StopToReSpin);

            BeginFreeSpinsToRespinRecovery = new BeginFreeSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            BeginFreeSpins.AddTransition(BeginFreeSpinsToRespinRecovery);
        }
    }
}
