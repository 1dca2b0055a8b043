/*
 * A slot component that stands in for the game state machine. It exposes the machine's states, its
 * transitions and its control calls through IGameStateMachine<SpinResponse>, and the current and
 * previous spin responses through IResponseProvider<SpinResponse>. Every member forwards to the
 * GameStateMachine member the component reaches through SlotComponent. None of the members stores
 * a result, so each read sees whatever machine that member holds at that moment. Reading any
 * member while GameStateMachine is null throws a NullReferenceException.
 */
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    public class GameStateMachineDecoratorComponent : SlotComponent, IGameStateMachine<SpinResponse>, IResponseProvider<SpinResponse>
    {
        /// <summary>
        /// Each state property is expression-bodied, so every read looks up GameStateMachine again
        /// and returns the state object the machine holds. Subscribers such as ParamedEntered
        /// handlers attach to the machine's own state objects.
        /// </summary>
        public ResponseState<SpinResponse> Bonus => GameStateMachine.Bonus;
        public ResponseState<SpinResponse> BonusRecovery => GameStateMachine.BonusRecovery;
        public ResponseState<SpinResponse> BeginFreeSpins => GameStateMachine.BeginFreeSpins;
        public ResponseState<SpinResponse> FreeSpin => GameStateMachine.FreeSpin;
        public ResponseState<SpinResponse> EndOfFreeSpins => GameStateMachine.EndOfFreeSpins;
        public ResponseState<SpinResponse> FreeSpinRecovery => GameStateMachine.FreeSpinRecovery;
        public ResponseState<SpinResponse> Idle => GameStateMachine.Idle;
        public ResponseState<SpinResponse> InitGame => GameStateMachine.InitGame;
        public MakeRequest<SpinResponse> MakeRequest => GameStateMachine.MakeRequest;
        public ResponseState<SpinResponse> RegularSpin => GameStateMachine.RegularSpin;
        public StopState<SpinResponse> Stop => GameStateMachine.Stop;
        public ResponseState<SpinResponse> ImmediatelyStop => GameStateMachine.ImmediatelyStop;
        public ResponseState<SpinResponse> Scatter => GameStateMachine.Scatter;
        /// <summary>
        /// The transition properties follow the same rule: each one forwards a read to the
        /// transition of the same name on the wrapped machine. Two of them, FreeSpinToMakeRequest
        /// and IdleToMakeRequest, are typed without the SpinResponse argument.
        /// </summary>
        public BeginFreeSpinToFreeSpin<SpinResponse> BeginFreeSpinToFreeSpin => GameStateMachine.BeginFreeSpinToFreeSpin;
        public BonusToFreeSpin<SpinResponse> BonusToFreeSpin => GameStateMachine.BonusToFreeSpin;
        public BonusToBeginFreeSpin<SpinResponse> BonusToBeginFreeSpin => GameStateMachine.BonusToBeginFreeSpin;
        public BonusToEndFreeSpin<SpinResponse> BonusToEndFreeSpin => GameStateMachine.BonusToEndFreeSpin;
        public BonusToRegularSpin<SpinResponse> BonusToRegularSpin => GameStateMachine.BonusToRegularSpin;
        public BonusToScatter<SpinResponse> BonusToScatter => GameStateMachine.BonusToScatter;
        public EndFreeSpinToIdle<SpinResponse> EndFreeSpinToIdle => GameStateMachine.EndFreeSpinToIdle;
        public StopToEndFreeSpin<SpinResponse> StopToEndFreeSpin => GameStateMachine.StopToEndFreeSpin;
        public MakeRequestToStopBeginFreeSpin<SpinResponse> MakeRequestToStopBeginFreeSpin => GameStateMachine.MakeRequestToStopBeginFreeSpin;
        public MakeRequestToStopScatter<SpinResponse> MakeRequestToStopScatter => GameStateMachine.MakeRequestToStopScatter;
        public ScatterToBonus<SpinResponse> ScatterToBonus => GameStateMachine.ScatterToBonus;
        public ScatterToRegularSpin<SpinResponse> ScatterToRegularSpin => GameStateMachine.ScatterToRegularSpin;
        public ScatterToFreeSpin<SpinResponse> ScatterToFreeSpin => GameStateMachine.ScatterToFreeSpin;
        public ScatterToEndFreespin<SpinResponse> ScatterToEndFreespin => GameStateMachine.ScatterToEndFreespin;
        public StopToBeginFreeSpin<SpinResponse> StopToBeginFreeSpin => GameStateMachine.StopToBeginFreeSpin;
        public StopToScatter<SpinResponse> StopToScatter => GameStateMachine.StopToScatter;
        public FreeSpinToMakeRequest FreeSpinToMakeRequest => GameStateMachine.FreeSpinToMakeRequest;
        public IdleToMakeRequest IdleToMakeRequest => GameStateMachine.IdleToMakeRequest;
        public StopToImmediatelyStop<SpinResponse> StopToImmediatelyStop => GameStateMachine.StopToImmediatelyStop;
        public ImmediatelyStopToStop<SpinResponse> ImmediatelyStopToStop => GameStateMachine.ImmediatelyStopToStop;
        public InitToBonusRecovery<SpinResponse> InitToBonusRecovery => GameStateMachine.InitToBonusRecovery;
        public InitToScatter<SpinResponse> InitToScatter => GameStateMachine.InitToScatter;
        public InitToIdle<SpinResponse> InitToIdle => GameStateMachine.InitToIdle;
        public InitToFreeSpinRecovery<SpinResponse> InitToFreeSpinRecovery => GameStateMachine.InitToFreeSpinRecovery;
        public InitToBeginFreeSpin<SpinResponse> InitToBeginFreeSpin => GameStateMachine.InitToBeginFreeSpin;
        public MakeRequestToStopBonus<SpinResponse> MakeRequestToStopBonus => GameStateMachine.MakeRequestToStopBonus;
        public MakeRequestToStopFreeSpin<SpinResponse> MakeRequestToStopFreeSpin => GameStateMachine.MakeRequestToStopFreeSpin;
        public MakeRequestToStopRegularSpin<SpinResponse> MakeRequestToStopRegularSpin => GameStateMachine.MakeRequestToStopRegularSpin;
        public RegularSpinToIdle<SpinResponse> RegularSpinToIdle => GameStateMachine.RegularSpinToIdle;
        public StopToBonus<SpinResponse> StopToBonus => GameStateMachine.StopToBonus;
        public StopToFreeSpin<SpinResponse> StopToFreeSpin => GameStateMachine.StopToFreeSpin;
        public StopToRegularSpin<SpinResponse> StopToRegularSpin => GameStateMachine.StopToRegularSpin;
        public BonusRecoveryToBonus<SpinResponse> BonusRecoveryToBonus => GameStateMachine.BonusRecoveryToBonus;
        public BonusRecoveryToInit<SpinResponse> BonusRecoveryToInit => GameStateMachine.BonusRecoveryToInit;
        public FreeSpinRecoveryToFreeSpin<SpinResponse> FreeSpinRecoveryToFreeSpin => GameStateMachine.FreeSpinRecoveryToFreeSpin;

        /// <summary>
        /// Whether a spin actually starts depends on the wrapped machine's active state, because
        /// this method only forwards the call.
        /// </summary>
        public void DoSpin()
        {
            GameStateMachine.DoSpin();
        }

        public void DoStop()
        {
            GameStateMachine.DoStop();
        }

        /// <summary>
        /// The response is handed on unchanged, so any flags a caller sets on it beforehand reach
        /// the machine as they are.
        /// </summary>
        public void DoStart(SpinResponse response)
        {
            GameStateMachine.DoStart(response);
        }

        /// <summary>
        /// Resume is forwarded with no arguments, so the machine goes on with the response it
        /// already holds.
        /// </summary>
        public void Resume()
        {
            GameStateMachine.Resume();
        }

        /// <summary>
        /// Returns the wrapped machine's active state object.
        /// </summary>
        public AbstractState GetActiveState()
        {
            return GameStateMachine.GetActiveState();
        }

        /// <summary>
        /// The string comparison is done by the wrapped machine.
        /// </summary>
        public bool ActiveStateIs(string state)
        {
            return GameStateMachine.ActiveStateIs(state);
        }

        /// <summary>
        /// Current and Previous are read from the MakeRequest state on every access, so they change
        /// as soon as that state records a new response.
        /// </summary>
        public SpinResponse Current => GameStateMachine.MakeRequest.CurrentResponse;

        public SpinResponse Previous => GameStateMachine.MakeRequest.PreviousResponse;
    }
}
