/*
 * Adds two states, SwitchEngine and CompleteMiniSlots, to the base game state machine and wires
 * transitions through them. Idle, InitGame, FreeSpinRecovery, FreeSpin and Scatter each gain a
 * transition into SwitchEngine, while Stop can go to CompleteMiniSlots and from there to
 * SwitchEngine. SwitchEngine exits to Idle, EndOfFreeSpins or MakeRequest. Every transition except
 * SwitchEngineToMakeRequest and CompleteMiniSlotsToSwitchEngine shares the zone manager given to
 * the constructor.
 */
using Evtero;

using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.Slot.Slot118.Transitions;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    class Slot118GameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        /// <summary>
        /// Handed to the transitions built in CreateTransitions.
        /// </summary>
        protected readonly Slot118GameZoneManager _gameZoneManager;

        #region Properties

        /// <summary>
        /// Set in CreateStates and null until then, as each transition property is until
        /// CreateTransitions runs.
        /// </summary>
        public ResponseState<TResponse> SwitchEngine { get; private set; }

        #endregion

        #region Transitions

        public Slot118IdleToSwitchEngine<TResponse> IdleToSwitchEngine { get; private set; }
        public Slot118FreeSpinToSwitchEngine<TResponse> FreeSpinToSwitchEngine { get; private set; }
        public Slot118ScatterToSwitchEngine<TResponse> ScatterToSwitchEngine { get; private set; }
        public Slot118SwitchEngineToEndOfFreeSpins<TResponse> SwitchEngineToEndOfFreeSpins { get; private set; }
        public Slot118SwitchEngineToMakeRequest<TResponse> SwitchEngineToMakeRequest { get; private set; }
        public Slot118InitToSwitchEngine<TResponse> InitToSwitchEngine { get; private set; }
        public Slot118FreeSpinRecoveryToSwitchEngine<TResponse> FreeSpinRecoveryToSwitchEngine { get; private set; }
        public Slot118SwitchEngineToIdle<TResponse> SwitchEngineToIdle { get; private set; }

        public ResponseState<TResponse> CompleteMiniSlots { get; private set; }
        public Slot118StopToCompleteMiniSlots<TResponse> StopToCompleteMiniSlots { get; private set; }
        public Slot118CompleteMiniSlotsToSwitchEngine<TResponse> CompleteMiniSlotsToSwitchEngine { get; private set; }

        #endregion

        public Slot118GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor, Slot118GameZoneManager gameZoneManager)
            : base(pulse, spinRequestor)
        {
            _gameZoneManager = gameZoneManager;
        }

        protected override void CreateStates()
        {
            base.CreateStates();

            // Created after base.CreateStates, alongside the base's states.
            SwitchEngine = CreateState("SwitchEngine");
            CompleteMiniSlots = CreateState("CompleteMiniSlots");
        }

        /// <summary>
        /// Uses SwitchEngine and CompleteMiniSlots, so CreateStates must have run first; each
        /// transition is stored in its property and registered on its source state, with its target
        /// state passed to its constructor.
        /// </summary>
        protected override void CreateTransitions()
        {
            base.CreateTransitions();

            IdleToSwitchEngine = new Slot118IdleToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder, _gameZoneManager);
            Idle.AddTransition(IdleToSwitchEngine);

            InitToSwitchEngine = new Slot118InitToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder, _gameZoneManager);
            InitGame.AddTransition(InitToSwitchEngine);

            FreeSpinRecoveryToSwitchEngine = new Slot118FreeSpinRecoveryToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder, _gameZoneManager);
            FreeSpinRecovery.AddTransition(FreeSpinRecoveryToSwitchEngine);

            SwitchEngineToIdle = new Slot118SwitchEngineToIdle<TResponse>(Idle, ResponseHolder, _gameZoneManager);
            // SwitchEngine gets three exits, added in the order Idle, EndOfFreeSpins, MakeRequest.
            SwitchEngine.AddTransition(SwitchEngineToIdle);

            FreeSpinToSwitchEngine = new Slot118FreeSpinToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder, _gameZoneManager);
            FreeSpin.AddTransition(FreeSpinToSwitchEngine);

            ScatterToSwitchEngine = new Slot118ScatterToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder, _gameZoneManager);
            Scatter.AddTransition(ScatterToSwitchEngine);

            SwitchEngineToEndOfFreeSpins = new Slot118SwitchEngineToEndOfFreeSpins<TResponse>(EndOfFreeSpins, ResponseHolder, _gameZoneManager);
            SwitchEngine.AddTransition(SwitchEngineToEndOfFreeSpins);

            // Takes no zone manager, unlike the other SwitchEngine exits.
            SwitchEngineToMakeRequest = new Slot118SwitchEngineToMakeRequest<TResponse>(MakeRequest, ResponseHolder);
            SwitchEngine.AddTransition(SwitchEngineToMakeRequest);

            // Leads from Stop into CompleteMiniSlots, whose only exit returns to SwitchEngine.
            StopToCompleteMiniSlots = new Slot118StopToCompleteMiniSlots<TResponse>(CompleteMiniSlots, ResponseHolder, _gameZoneManager);
            Stop.AddTransition(StopToCompleteMiniSlots);

            CompleteMiniSlotsToSwitchEngine = new Slot118CompleteMiniSlotsToSwitchEngine<TResponse>(SwitchEngine, ResponseHolder);
            CompleteMiniSlots.AddTransition(CompleteMiniSlotsToSwitchEngine);
        }
    }
}
