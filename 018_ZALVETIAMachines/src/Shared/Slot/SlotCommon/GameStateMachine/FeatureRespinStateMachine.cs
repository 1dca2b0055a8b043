/*
 * Respins variant of the feature state machine with two separate feature states: FeatureRecovery
 * is entered only from InitGame and Feature only from Stop. FeatureRecovery exits through the base
 * init transitions, including respins recovery. Feature exits through the base stop transitions,
 * including begin, continue and end respins. Feature gets no init exits and FeatureRecovery no
 * stop exits, so each state is left only along the path it was entered from.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Evtero;

    class FeatureRespinStateMachine<TResponse> : Machines.Slot.RespinsSlot.RespinsStateMachine<TResponse>
        where TResponse : SpinResponse
    {
        public ResponseState<TResponse> Feature { get; private set; }

        public ResponseState<TResponse> FeatureRecovery { get; private set; }

        /// <summary>
        /// Despite its type name, this transition leads into FeatureRecovery, not Feature.
        /// </summary>
        public InitToFeature<TResponse> InitToFeatureRecovery { get; private set; }

        public Slot.GameStateMachine.StopToFeature<TResponse> StopToFeature { get; private set; }

        public bool BlockEvents
        {
            get { return Stm.BlockEvents; }
            set { Stm.BlockEvents = value; }
        }

        public FeatureRespinStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }

        protected override void CreateStates()
        {
            base.CreateStates();
            Feature = CreateState("Feature");
            FeatureRecovery = CreateState("FeatureRecovery");
        }

        protected override void CreateTransitions()
        {
            // Base transitions must exist first, because the lines below attach those same
            // transition objects as exits of the new states.
            base.CreateTransitions();
            InitToFeatureRecovery = new InitToFeature<TResponse>(FeatureRecovery, ResponseHolder);
            InitGame.AddTransition(InitToFeatureRecovery);
            FeatureRecovery.AddTransition(InitToFreeSpinRecovery);
            FeatureRecovery.AddTransition(InitToBeginFreeSpin);
            FeatureRecovery.AddTransition(InitToBonusRecovery);
            FeatureRecovery.AddTransition(InitToIdle);
            FeatureRecovery.AddTransition(InitToScatter);
            FeatureRecovery.AddTransition(InitToRespinsRecovery);

            // Feature is reached only here, after a spin stops.
            StopToFeature = new Slot.GameStateMachine.StopToFeature<TResponse>(Feature, ResponseHolder);
            Stop.AddTransition(StopToFeature);
            Feature.AddTransition(StopToBonus);
            Feature.AddTransition(StopToBeginFreeSpin);
            Feature.AddTransition(StopToFreeSpin);
            Feature.AddTransition(StopToEndFreeSpin);
            Feature.AddTransition(StopToRegularSpin);
            Feature.AddTransition(StopToScatter);
            Feature.AddTransition(StopToBeginRespins);
            Feature.AddTransition(StopToRespins);
            Feature.AddTransition(StopToEndRespins);
        }
    }
}
