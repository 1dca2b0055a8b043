/*
 * Exposes a spin flow's states, and each transition between them, as properties typed by the spin
 * response, plus the calls that move the flow and report its active state. Most states are
 * ResponseState<TResponse>, while MakeRequest and Stop have their own types. Going by their names,
 * transitions read source then target, so StopToBonus leads from Stop to Bonus.
 */
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>
    /// TResponse must derive from SpinResponse, so every response-typed state and transition here
    /// works on the same response type.
    /// </summary>
    public interface IGameStateMachine<TResponse> where TResponse : SpinResponse
    {
        void Initialize();
        ResponseState<TResponse> Bonus { get; }
        ResponseState<TResponse> BonusRecovery { get; }
        ResponseState<TResponse> BeginFreeSpins { get; }
        ResponseState<TResponse> FreeSpin { get; }
        ResponseState<TResponse> EndOfFreeSpins { get; }
        ResponseState<TResponse> FreeSpinRecovery { get; }
        ResponseState<TResponse> Idle { get; }
        ResponseState<TResponse> InitGame { get; }
        MakeRequest<TResponse> MakeRequest { get; }
        ResponseState<TResponse> RegularSpin { get; }
        StopState<TResponse> Stop { get; }
        ResponseState<TResponse> ImmediatelyStop { get; }
        ResponseState<TResponse> Scatter { get; }
        BeginFreeSpinToFreeSpin<TResponse> BeginFreeSpinToFreeSpin { get; }
        BonusToFreeSpin<TResponse> BonusToFreeSpin { get; }
        BonusToBeginFreeSpin<TResponse> BonusToBeginFreeSpin { get; }
        BonusToEndFreeSpin<TResponse> BonusToEndFreeSpin { get; }
        BonusToRegularSpin<TResponse> BonusToRegularSpin { get; }
        BonusToScatter<TResponse> BonusToScatter { get; }
        EndFreeSpinToIdle<TResponse> EndFreeSpinToIdle { get; }
        StopToEndFreeSpin<TResponse> StopToEndFreeSpin { get; }
        MakeRequestToStopBeginFreeSpin<TResponse> MakeRequestToStopBeginFreeSpin { get; }
        MakeRequestToStopScatter<TResponse> MakeRequestToStopScatter { get; }
        ScatterToBonus<TResponse> ScatterToBonus { get; }
        ScatterToRegularSpin<TResponse> ScatterToRegularSpin { get; }
        ScatterToFreeSpin<TResponse> ScatterToFreeSpin { get; }
        ScatterToEndFreespin<TResponse> ScatterToEndFreespin { get; }
        StopToBeginFreeSpin<TResponse> StopToBeginFreeSpin { get; }
        StopToScatter<TResponse> StopToScatter { get; }
        /// <summary>
        /// These two take no response type parameter, unlike every other transition here.
        /// </summary>
        FreeSpinToMakeRequest FreeSpinToMakeRequest { get; }
        IdleToMakeRequest IdleToMakeRequest { get; }
        StopToImmediatelyStop<TResponse> StopToImmediatelyStop { get; }
        ImmediatelyStopToStop<TResponse> ImmediatelyStopToStop { get; }
        InitToBonusRecovery<TResponse> InitToBonusRecovery { get; }
        InitToScatter<TResponse> InitToScatter { get; }
        InitToIdle<TResponse> InitToIdle { get; }
        InitToFreeSpinRecovery<TResponse> InitToFreeSpinRecovery { get; }
        InitToBeginFreeSpin<TResponse> InitToBeginFreeSpin { get; }
        MakeRequestToStopBonus<TResponse> MakeRequestToStopBonus { get; }
        MakeRequestToStopFreeSpin<TResponse> MakeRequestToStopFreeSpin { get; }
        MakeRequestToStopRegularSpin<TResponse> MakeRequestToStopRegularSpin { get; }
        RegularSpinToIdle<TResponse> RegularSpinToIdle { get; }
        StopToBonus<TResponse> StopToBonus { get; }
        StopToFreeSpin<TResponse> StopToFreeSpin { get; }
        StopToRegularSpin<TResponse> StopToRegularSpin { get; }
        BonusRecoveryToBonus<TResponse> BonusRecoveryToBonus { get; }
        BonusRecoveryToInit<TResponse> BonusRecoveryToInit { get; }
        FreeSpinRecoveryToFreeSpin<TResponse> FreeSpinRecoveryToFreeSpin { get; }

        void DoSpin();
        void DoStop();
        /// <summary>
        /// DoStart is the only call here that hands a response in directly.
        /// </summary>
        void DoStart(TResponse response);
        void Resume();
        /// <summary>
        /// Returns the active state as the state machine library's AbstractState.
        /// </summary>
        AbstractState GetActiveState();
        /// <summary>
        /// Checks the active state against a name given as a string rather than a state object.
        /// </summary>
        bool ActiveStateIs(string state);
    }
}
