/*
 * Adds one "Feature" state to the base game state machine, reachable from InitGame through
 * InitToFeature and from Stop through StopToFeature. Feature reuses the base init transitions as
 * its exits after init and the base stop transitions as its exits after a stop. Once a feature
 * finishes, the game therefore moves on just as it would have from InitGame or Stop.
 * CreateTransitions reads Feature, so CreateStates must have run first.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Evtero;

    public class FeatureGameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        public ResponseState<TResponse> Feature { get; private set; }

        public InitToFeature<TResponse> InitToFeature { get; private set; }

        public Slot.GameStateMachine.StopToFeature<TResponse> StopToFeature { get; private set; }

        /// <summary>
        /// Forwards to Stm.BlockEvents so holders of this machine can toggle event blocking
        /// directly.
        /// </summary>
        public bool BlockEvents
        {
            get { return Stm.BlockEvents; }
            set { Stm.BlockEvents = value; }
        }

        public FeatureGameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateStates()
        {
            // Base states such as InitGame and Stop are created first, because the Feature edges
            // added later attach to them.
            base.CreateStates();
            Feature = CreateState("Feature");
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();

            InitToFeature = new InitToFeature<TResponse>(Feature, ResponseHolder);
            InitGame.AddTransition(InitToFeature);
            Feature.AddTransition(InitToBeginFreeSpin);
            Feature.AddTransition(InitToBonusRecovery);
            Feature.AddTransition(InitToFreeSpinRecovery);
            Feature.AddTransition(InitToIdle);
            Feature.AddTransition(InitToScatter);

            StopToFeature = new Slot.GameStateMachine.StopToFeature<TResponse>(Feature, ResponseHolder);
            Stop.AddTransition(StopToFeature);
            Feature.AddTransition(StopToBonus);
            Feature.AddTransition(StopToBeginFreeSpin);
            Feature.AddTransition(StopToFreeSpin);
            Feature.AddTransition(StopToEndFreeSpin);
            Feature.AddTransition(StopToRegularSpin);
            Feature.AddTransition(StopToScatter);
        }
    }
}
