/*
 * Builds and drives the slot game's state machine: an ExclusiveState root holding named states for
 * init, recovery, idle, request, stop, spin, scatter, bonus and free-spin phases, linked by
 * transitions that each test the incoming event. The constructor creates only the root and a
 * ResponseHolder that every ResponseState and response transition shares. Initialize must then run
 * to build the states and, after them, the transitions that point at them. Callers start the
 * machine with DoStart, which stores a response and feeds it in as a ResponseEvent, and then push
 * SpinEvent and StopEvent through DoSpin and DoStop.
 */
using Evtero;
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;

namespace ReelsEngine.BaseGame.GameStateMachine
{
    /// <summary>
    /// Non-generic base with a protected constructor, so other code can hold a game state machine
    /// without naming its TResponse type.
    /// </summary>
    public abstract class AbstractGameStateMachine
    {
        protected AbstractGameStateMachine()
        {}
    }

	/// <summary>
	/// Defines the Game State Machine.
	/// </summary>
	public class GameStateMachine<TResponse> : AbstractGameStateMachine where TResponse : SpinResponse
	{
		/// <summary>
		/// Handed only to the MakeRequest state; no other state or transition in this class
		/// receives it.
		/// </summary>
		protected readonly ISpinRequestor<TResponse> SpinRequestor;
		/// <summary>
		/// Root of the machine: every state is created against it, and all events reach the states
		/// through its SendEvent.
		/// </summary>
		protected readonly ExclusiveState Stm;
		/// <summary>
		/// One instance shared by all ResponseState objects and response transitions, so the
		/// response stored by DoStart is the one they all read.
		/// </summary>
		protected readonly ResponseHolder<TResponse> ResponseHolder;

		/// <summary>
		/// States and transitions are not built here; until Initialize runs, every state and
		/// transition property is null.
		/// </summary>
		public GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
		{
			SpinRequestor = spinRequestor;
			ResponseHolder = new ResponseHolder<TResponse>();
			Stm = new ExclusiveState { FramePulse = pulse };
		}

		/// <summary>
		/// Must run before DoStart, DoSpin or DoStop. States come first because each transition
		/// constructor takes its target state and AddTransition is called on the source state; in
		/// the reverse order both would be null.
		/// </summary>
		public void Initialize()
		{
			CreateStates();
			CreateTransitions();
		}

		/// <summary>
		/// Virtual so a subclass can add or replace states; an override that skips this base call
		/// must still set every state property and Stm.InitialState before CreateTransitions runs.
		/// </summary>
		protected virtual void CreateStates()
		{
			Bonus = CreateState("Bonus");
			BonusRecovery = CreateState("BonusRecovery");
			FreeSpin = CreateState("FreeSpin");
			FreeSpinRecovery = CreateState("FreeSpinRecovery");
			Idle = CreateState("Idle");
			InitGame = CreateState("InitGame");
			// Unlike the states built by CreateState, MakeRequest is the only state given the spin
			// requestor.
			MakeRequest = new ReelsEngine.BaseGame.GameStateMachine.States.MakeRequest<TResponse>(Stm, SpinRequestor, ResponseHolder, "MakeRequest");
			RegularSpin = CreateState("RegularSpin");
            // Stop is a StopState rather than a plain ResponseState, and all five MakeRequest
            // transitions and ImmediatelyStop lead to it.
            Stop = new StopState<TResponse>(Stm, "Stop", ResponseHolder);
			ImmediatelyStop = CreateState("ImmediatelyStop");
			BeginFreeSpins = CreateState("BeginFreeSpins");
			EndOfFreeSpins = CreateState("EndOfFreeSpins");
			Scatter = CreateState("Scatter");
			// DoStart's first ResponseEvent is tested by InitGame's transitions, which lead to the
			// recovery, begin-free-spin, scatter or idle states.
			Stm.InitialState = InitGame;
		}

    	/// <summary>
    	/// The private setters mean only this class assigns the states, and all of them stay null
    	/// until Initialize.
    	/// </summary>
    	public ResponseState<TResponse> Bonus { get; private set; }
		public ResponseState<TResponse> BonusRecovery { get; private set; }
		public ResponseState<TResponse> BeginFreeSpins { get; private set; }
		public ResponseState<TResponse> FreeSpin { get; private set; }
		public ResponseState<TResponse> EndOfFreeSpins { get; private set; }
		public ResponseState<TResponse> FreeSpinRecovery { get; private set; }
		public ResponseState<TResponse> Idle { get; private set; }
		public ResponseState<TResponse> InitGame { get; private set; }
		public MakeRequest<TResponse> MakeRequest { get; private set; }
		public ResponseState<TResponse> RegularSpin { get; private set; }
        public StopState<TResponse> Stop { get; private set; }
		public ResponseState<TResponse> ImmediatelyStop { get; private set; }
		public ResponseState<TResponse> Scatter { get; private set; }

		/// <summary>
		/// Virtual so a subclass can change the graph, and it relies on every state property
		/// already being set. The Bonus tests split cleanly: IsScatter picks Scatter; otherwise a
		/// free-spin Count above 0 picks BeginFreeSpins or FreeSpin by IsBegin, and a Count of 0
		/// picks EndOfFreeSpins if the previous response held, say, 3 free spins, or RegularSpin if
		/// it held none or is null. So exactly one Bonus transition matches any response.
		/// </summary>
		protected virtual void CreateTransitions()
		{
			BeginFreeSpinToFreeSpin = new BeginFreeSpinToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
			BeginFreeSpins.AddTransition(BeginFreeSpinToFreeSpin);

			BonusToFreeSpin = new BonusToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
			Bonus.AddTransition(BonusToFreeSpin);

			BonusToBeginFreeSpin = new BonusToBeginFreeSpin<TResponse>(BeginFreeSpins, ResponseHolder);
			Bonus.AddTransition(BonusToBeginFreeSpin);

			BonusToEndFreeSpin = new BonusToEndFreeSpin<TResponse>(EndOfFreeSpins, ResponseHolder);
			Bonus.AddTransition(BonusToEndFreeSpin);

			BonusToRegularSpin = new BonusToRegularSpin<TResponse>(RegularSpin, ResponseHolder);
			Bonus.AddTransition(BonusToRegularSpin);

			BonusToScatter = new BonusToScatter<TResponse>(Scatter, ResponseHolder);
			Bonus.AddTransition(BonusToScatter);

			EndFreeSpinToIdle = new EndFreeSpinToIdle<TResponse>(Idle, ResponseHolder);
			EndOfFreeSpins.AddTransition(EndFreeSpinToIdle);

			StopToEndFreeSpin = new StopToEndFreeSpin<TResponse>(EndOfFreeSpins, ResponseHolder);
			Stop.AddTransition(StopToEndFreeSpin);

			// FreeSpin and Idle both lead to MakeRequest; FreeSpinToMakeRequest fires on any
			// SpinEvent, which is what DoSpin posts.
			FreeSpinToMakeRequest = new FreeSpinToMakeRequest(MakeRequest);
			FreeSpin.AddTransition(FreeSpinToMakeRequest);

			IdleToMakeRequest = new IdleToMakeRequest(MakeRequest);
			Idle.AddTransition(IdleToMakeRequest);

			// Stop and ImmediatelyStop point at each other, so ImmediatelyStop always returns to
			// Stop rather than ending the cycle.
			StopToImmediatelyStop = new StopToImmediatelyStop<TResponse>(ImmediatelyStop, ResponseHolder);
			Stop.AddTransition(StopToImmediatelyStop);

			// Recovery starts from InitGame; BonusRecovery later moves on to Bonus or falls back
			// to InitGame.
			InitToBonusRecovery = new InitToBonusRecovery<TResponse>(BonusRecovery, ResponseHolder);
			InitGame.AddTransition(InitToBonusRecovery);

			InitToFreeSpinRecovery = new InitToFreeSpinRecovery<TResponse>(FreeSpinRecovery, ResponseHolder);
			InitGame.AddTransition(InitToFreeSpinRecovery);

			InitToBeginFreeSpin = new InitToBeginFreeSpin<TResponse>(BeginFreeSpins, ResponseHolder);
			InitGame.AddTransition(InitToBeginFreeSpin);

			// Built through the virtual factory so a subclass can supply its own InitToScatter
			// without overriding this whole method.
			InitToScatter = CreateInitToScatterTransition();
			InitGame.AddTransition(InitToScatter);

			InitToIdle = new InitToIdle<TResponse>(Idle, ResponseHolder);
			InitGame.AddTransition(InitToIdle);

			ImmediatelyStopToStop = new ImmediatelyStopToStop<TResponse>(Stop, ResponseHolder);
			ImmediatelyStop.AddTransition(ImmediatelyStopToStop);

			MakeRequestToStopBeginFreeSpin = new MakeRequestToStopBeginFreeSpin<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopBeginFreeSpin);

			MakeRequestToStopBonus = new MakeRequestToStopBonus<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopBonus);

			MakeRequestToStopFreeSpin = new MakeRequestToStopFreeSpin<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopFreeSpin);

			MakeRequestToStopRegularSpin = new MakeRequestToStopRegularSpin<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopRegularSpin);

			MakeRequestToStopScatter = new MakeRequestToStopScatter<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopScatter);

			RegularSpinToIdle = new RegularSpinToIdle<TResponse>(Idle, ResponseHolder);
			RegularSpin.AddTransition(RegularSpinToIdle);

			ScatterToBonus = new ScatterToBonus<TResponse>(Bonus, ResponseHolder);
			Scatter.AddTransition(ScatterToBonus);

			ScatterToRegularSpin = new ScatterToRegularSpin<TResponse>(RegularSpin, ResponseHolder);
			Scatter.AddTransition(ScatterToRegularSpin);

			ScatterToFreeSpin = new ScatterToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
			Scatter.AddTransition(ScatterToFreeSpin);

			ScatterToEndFreespin = new ScatterToEndFreespin<TResponse>(EndOfFreeSpins, ResponseHolder);
			Scatter.AddTransition(ScatterToEndFreespin);

			StopToBeginFreeSpin = new StopToBeginFreeSpin<TResponse>(BeginFreeSpins, ResponseHolder);
			Stop.AddTransition(StopToBeginFreeSpin);

			StopToBonus = new StopToBonus<TResponse>(Bonus, ResponseHolder);
			Stop.AddTransition(StopToBonus);

			StopToFreeSpin = new StopToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
			Stop.AddTransition(StopToFreeSpin);

			StopToRegularSpin =  new StopToRegularSpin<TResponse>(RegularSpin, ResponseHolder);
			Stop.AddTransition(StopToRegularSpin);

			StopToScatter = new StopToScatter<TResponse>(Scatter, ResponseHolder);
			Stop.AddTransition(StopToScatter);

            FreeSpinRecoveryToFreeSpin = new FreeSpinRecoveryToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
            FreeSpinRecovery.AddTransition(FreeSpinRecoveryToFreeSpin);

            // BonusRecoveryToBonus tests IsBonus and BonusRecoveryToInit tests its negation, so
            // exactly one of the pair matches any response.
            BonusRecoveryToBonus = new BonusRecoveryToBonus<TResponse>(Bonus, ResponseHolder);
            BonusRecovery.AddTransition(BonusRecoveryToBonus);

            BonusRecoveryToInit = new BonusRecoveryToInit<TResponse>(InitGame, ResponseHolder);
            BonusRecovery.AddTransition(BonusRecoveryToInit);
		}

		/// <summary>
		/// The default targets the Scatter state and the shared holder; it must run after
		/// CreateStates so that Scatter is not null.
		/// </summary>
		protected virtual InitToScatter<TResponse> CreateInitToScatterTransition()
		{
			return new InitToScatter<TResponse>(Scatter, ResponseHolder);
		}

        /// <summary>
        /// Exposed so callers or subclasses can reach individual transitions; each is null until
        /// Initialize.
        /// </summary>
        public BeginFreeSpinToFreeSpin<TResponse> BeginFreeSpinToFreeSpin { get; private set; }
        public BonusToFreeSpin<TResponse> BonusToFreeSpin { get; private set; }
		public BonusToBeginFreeSpin<TResponse> BonusToBeginFreeSpin { get; private set; }
		public BonusToEndFreeSpin<TResponse> BonusToEndFreeSpin { get; private set; }
		public BonusToRegularSpin<TResponse> BonusToRegularSpin { get; private set; }
		public BonusToScatter<TResponse> BonusToScatter { get; private set; }
		public EndFreeSpinToIdle<TResponse> EndFreeSpinToIdle { get; private set; }
		public StopToEndFreeSpin<TResponse> StopToEndFreeSpin { get; private set; }
		public MakeRequestToStopBeginFreeSpin<TResponse> MakeRequestToStopBeginFreeSpin { get; private set; }
		public MakeRequestToStopScatter<TResponse> MakeRequestToStopScatter { get; private set; }
		public ScatterToBonus<TResponse> ScatterToBonus { get; private set; }
		public ScatterToRegularSpin<TResponse> ScatterToRegularSpin { get; private set; }
		public ScatterToFreeSpin<TResponse> ScatterToFreeSpin { get; private set; }
		public ScatterToEndFreespin<TResponse> ScatterToEndFreespin { get; private set; }
		public StopToBeginFreeSpin<TResponse> StopToBeginFreeSpin { get; private set; }
		public StopToScatter<TResponse> StopToScatter { get; private set; }
		public FreeSpinToMakeRequest FreeSpinToMakeRequest { get; private set; }
		public IdleToMakeRequest IdleToMakeRequest { get; private set; }
		public StopToImmediatelyStop<TResponse> StopToImmediatelyStop { get; private set; }
		public ImmediatelyStopToStop<TResponse> ImmediatelyStopToStop { get; private set; }
		public InitToBonusRecovery<TResponse> InitToBonusRecovery { get; private set; }
		public InitToScatter<TResponse> InitToScatter { get; private set; }
		public InitToIdle<TResponse> InitToIdle { get; private set; }
		public InitToFreeSpinRecovery<TResponse> InitToFreeSpinRecovery { get; private set; }
		public InitToBeginFreeSpin<TResponse> InitToBeginFreeSpin { get; private set; }
		public MakeRequestToStopBonus<TResponse> MakeRequestToStopBonus { get; private set; }
		public MakeRequestToStopFreeSpin<TResponse> MakeRequestToStopFreeSpin { get; private set; }
		public MakeRequestToStopRegularSpin<TResponse> MakeRequestToStopRegularSpin { get; private set; }
		public RegularSpinToIdle<TResponse> RegularSpinToIdle { get; private set; }
		public StopToBonus<TResponse> StopToBonus { get; private set; }
		public StopToFreeSpin<TResponse> StopToFreeSpin { get; private set; }
		public StopToRegularSpin<TResponse> StopToRegularSpin { get; private set; }
        public BonusRecoveryToBonus<TResponse> BonusRecoveryToBonus { get; private set; }
        public BonusRecoveryToInit<TResponse> BonusRecoveryToInit { get; private set; }
        public FreeSpinRecoveryToFreeSpin<TResponse> FreeSpinRecoveryToFreeSpin { get; private set; }

		/// <summary>
		/// FreeSpinToMakeRequest is one transition that accepts this SpinEvent.
		/// </summary>
		public void DoSpin()
		{
			PostEvent(new Events.SpinEvent ());
		}

		/// <summary>
		/// Takes the same path as DoSpin, but with a StopEvent.
		/// </summary>
		public void DoStop()
		{
			PostEvent(new Events.StopEvent ());
		}

		/// <summary>
		/// The response is stored before Start so that states already see it as CurrentResponse,
		/// then posted after Start so that InitGame's transitions can test it. PreviousResponse is
		/// not changed here.
		/// </summary>
		public void DoStart(TResponse response)
		{
			ResponseHolder.CurrentResponse = response;
			Stm.Start ();
			PostEvent (new Events.ResponseEvent<TResponse> (response));
		}

		/// <summary>
		/// Restarts from the stored response by running DoStart again, which calls Stm.Start once
		/// more and reposts it; does nothing when no response has been stored.
		/// </summary>
		public void Resume()
		{
			if(ResponseHolder.CurrentResponse != null)
			{
				DoStart(ResponseHolder.CurrentResponse);
			}
		}

		/// <summary>
		/// Returns the first active state, or null when none is active, such as before DoStart.
		/// </summary>
		public AbstractState GetActiveState()
		{
			if (Stm.GetActiveStates ().Count > 0) {
				return Stm.GetActiveStates()[0];
			}

			return null;
		}

		/// <summary>
		/// Compares the first active state's Id, the string given when the state was created such
		/// as "Idle", using an ordinal, case-sensitive match; returns false when no state is
		/// active.
		/// </summary>
		public bool ActiveStateIs(string state)
		{
			return Stm.GetActiveStates ().Count > 0
				&& Stm.GetActiveStates()[0].Id.Equals(state);
		}

		#region Private Methods

		/// <summary>
		/// Every plain state is created here, so each one shares Stm and the single ResponseHolder.
		/// </summary>
		protected ResponseState<TResponse> CreateState(string id)
		{
			return new ResponseState<TResponse>(Stm, id, ResponseHolder);
		}

		/// <summary>
		/// Single route for events: DoSpin, DoStop and DoStart all send through here.
		/// </summary>
		protected void PostEvent(Event e)
		{
			Stm.SendEvent(e);
		}

		#endregion Private Methods
	}
}
