/*
 * Extends the base game state machine with a respins cycle, recovery paths into it and exits out
 * of it. A spin goes from MakeRequest to Stop to BeginRespins to Respins, then loops from Respins
 * to MakeRequest to Stop and back to Respins, and finally reaches EndOfRespins. EndOfRespins leads
 * to Idle, FreeSpin, EndOfFreeSpins or Scatter. Restored sessions enter through RespinsRecovery
 * from InitGame, FreeSpinRecovery, EndOfFreeSpins or BeginFreeSpins, and Bonus can lead straight
 * to BeginRespins, Respins or EndOfRespins. All transitions but one share the base ResponseHolder,
 * and some also receive this machine.
 */
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    class RespinsStateMachine<TResponse> : GameStateMachine<TResponse>
       where TResponse : SpinResponse
    {
        /// <summary>
        /// These four states are added to the base set; each is created in CreateStates and is null
        /// until then.
        /// </summary>
        public ResponseState<TResponse> BeginRespins { get; private set; }
        public ResponseState<TResponse> Respins { get; private set; }
        public ResponseState<TResponse> EndOfRespins { get; private set; }
        public ResponseState<TResponse> RespinsRecovery { get; private set; }

        /// <summary>
        /// Transitions are kept as public properties and stay null until CreateTransitions assigns
        /// them.
        /// </summary>
        public MakeRequestToStopBeginRespins<TResponse> MakeRequestToStopBeginRespins { get; private set; }
        public StopToBeginRespins<TResponse> StopToBeginRespins { get; private set; }
        public BeginRespinsToRespins<TResponse> BeginRespinsToRespins { get; private set; }
        public MakeRequestToStopRespins<TResponse> MakeRequestToStopRespins { get; private set; }
        public StopToRespins<TResponse> StopToRespins { get; private set; }
        public RespinsToMakeRequest RespinsToMakeRequest { get; private set; }
        public MakeRequestToEndRespins<TResponse> MakeRequestToEndRespins { get; private set; }
        public StopToEndRespins<TResponse> StopToEndRespins { get; private set; }
        public EndRespinsToIdle<TResponse> EndRespinsToIdle { get; private set; }
        public EndRespinsToFreeSpin<TResponse> EndRespinsToFreeSpin { get; private set; }
        public EndRespinsToEndFreeSpin<TResponse> EndRespinsToEndFreeSpin { get; private set; }
        public EndRespinsToScatter<TResponse> EndRespinsToScatter { get; private set; }

        /// <summary>
        /// These transitions resume an interrupted respins sequence through RespinsRecovery.
        /// </summary>
        public InitToRespinsRecovery<TResponse> InitToRespinsRecovery { get; private set; }
        public FreeSpinRecoveryToRespinsRecovery<TResponse> FreeSpinRecoveryToRespinsRecovery { get; private set; }
        public EndFreeSpinToRespinRecovery<TResponse> EndFreeSpinToRespinRecovery { get; private set; }
        public BeginFreeSpinToRespinRecovery<TResponse> BeginFreeSpinToRespinRecovery { get; private set; }
        public RespinsRecoveryToRespin<TResponse> RespinsRecoveryToRespin { get; private set; }

        public BonusToBeginRespins<TResponse> BonusToBeginRespins { get; private set; }
        public BonusToRespins<TResponse> BonusToRespins { get; private set; }
        public BonusToEndRespins<TResponse> BonusToEndRespins { get; private set; }

        public RespinsStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateStates()
        {
            // The base states must exist first, because the new transitions target and attach to
            // Stop, MakeRequest, Idle, FreeSpin, EndOfFreeSpins, Scatter and other base states.
            base.CreateStates();

            BeginRespins = CreateState("BeginRespins");
            Respins = CreateState("Respins");
            EndOfRespins = CreateState("EndOfRespins");
            RespinsRecovery = CreateState("RespinsRecovery");
        }

        protected override void CreateTransitions()
        {
            // Base transitions are attached first, so on base states such as MakeRequest and Stop
            // the respins transitions are added after the base ones.
            base.CreateTransitions();

            // MakeRequest gains three exits to Stop, one for each respins phase (begin, ongoing
            // and end); which one applies is decided inside the transition classes.
            MakeRequestToStopBeginRespins = new MakeRequestToStopBeginRespins<TResponse>(Stop, ResponseHolder);
            MakeRequest.AddTransition(MakeRequestToStopBeginRespins);

            // Stop likewise gains three exits, to BeginRespins, Respins and EndOfRespins, matching
            // the three request transitions.
            StopToBeginRespins = new StopToBeginRespins<TResponse>(BeginRespins, ResponseHolder);
            Stop.AddTransition(StopToBeginRespins);

            BeginRespinsToRespins = new BeginRespinsToRespins<TResponse>(Respins, ResponseHolder, this);
            BeginRespins.AddTransition(BeginRespinsToRespins);

            MakeRequestToStopRespins = new MakeRequestToStopRespins<TResponse>(Stop, ResponseHolder);
            MakeRequest.AddTransition(MakeRequestToStopRespins);

            StopToRespins = new StopToRespins<TResponse>(Respins, ResponseHolder, this);
            Stop.AddTransition(StopToRespins);

            // This is the only transition built without the ResponseHolder and the only exit added
            // from Respins, which closes the loop back to MakeRequest.
            RespinsToMakeRequest = new RespinsToMakeRequest(MakeRequest);
            Respins.AddTransition(RespinsToMakeRequest);

            MakeRequestToEndRespins = new MakeRequestToEndRespins<TResponse>(Stop, ResponseHolder);
            MakeRequest.AddTransition(MakeRequestToEndRespins);

            StopToEndRespins = new StopToEndRespins<TResponse>(EndOfRespins, ResponseHolder);
            Stop.AddTransition(StopToEndRespins);

            // EndOfRespins gets four exits, to Idle, FreeSpin, EndOfFreeSpins and Scatter, and
            // each is given the ResponseHolder.
            EndRespinsToIdle = new EndRespinsToIdle<TResponse>(Idle, ResponseHolder);
            EndOfRespins.AddTransition(EndRespinsToIdle);

            EndRespinsToFreeSpin = new EndRespinsToFreeSpin<TResponse>(FreeSpin, ResponseHolder, this);
            EndOfRespins.AddTransition(EndRespinsToFreeSpin);

            EndRespinsToEndFreeSpin = new EndRespinsToEndFreeSpin<TResponse>(EndOfFreeSpins, ResponseHolder);
            EndOfRespins.AddTransition(EndRespinsToEndFreeSpin);

            EndRespinsToScatter = new EndRespinsToScatter<TResponse>(Scatter, ResponseHolder);
            EndOfRespins.AddTransition(EndRespinsToScatter);

            // Startup and three free-spin states can each lead to RespinsRecovery, which then
            // resumes in Respins.
            InitToRespinsRecovery = new InitToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
            InitGame.AddTransition(InitToRespinsRecovery);

            FreeSpinRecoveryToRespinsRecovery = new FreeSpinRecoveryToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
            FreeSpinRecovery.AddTransition(FreeSpinRecoveryToRespinsRecovery);

            EndFreeSpinToRespinRecovery = new EndFreeSpinToRespinRecovery<TResponse>(RespinsRecovery, ResponseHolder);
            EndOfFreeSpins.AddTransition(EndFreeSpinToRespinRecovery);

            BeginFreeSpinToRespinRecovery = new BeginFreeSpinToRespinRecovery<TResponse>(RespinsRecovery, ResponseHolder);
            BeginFreeSpins.AddTransition(BeginFreeSpinToRespinRecovery);

            RespinsRecoveryToRespin = new RespinsRecoveryToRespin<TResponse>(Respins, ResponseHolder, this);
            RespinsRecovery.AddTransition(RespinsRecoveryToRespin);

            // Bonus can return to any respins phase, and these three transitions also receive this
            // machine.
            BonusToBeginRespins = new BonusToBeginRespins<TResponse>(BeginRespins, ResponseHolder, this);
            Bonus.AddTransition(BonusToBeginRespins);

            BonusToRespins = new BonusToRespins<TResponse>(Respins, ResponseHolder, this);
            Bonus.AddTransition(BonusToRespins);

            BonusToEndRespins = new BonusToEndRespins<TResponse>(EndOfRespins, ResponseHolder, this);
            Bonus.AddTransition(BonusToEndRespins);
        }
    }
}
