using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    /// <summary>
    /// The game state machine's core states and transitions by the names its core behavior gives them
    /// (CoreGameStateMachineBehavior; the re-spins' states by the names the machines' re-spins modules give them), as the
    /// machines' parts subscribe to them.
    /// </summary>
    public static class GameStateMachineExtensions
    {
        public static ResponseState<SpinResponse> GetInitGame(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("InitGame");

        public static ResponseState<SpinResponse> GetIdle(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("Idle");

        public static MakeRequest<SpinResponse> GetMakeRequest(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<MakeRequest<SpinResponse>>("MakeRequest");

        public static ResponseState<SpinResponse> GetBeginFreeSpins(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("BeginFreeSpins");

        public static ResponseState<SpinResponse> GetBeginReSpins(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("BeginRespins");

        public static ResponseState<SpinResponse> GetReSpinsRecovery(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("RespinsRecovery");

        public static StopState<SpinResponse> GetStop(this IGameStateMachine stateMachine) => stateMachine.GetStop<SpinResponse>();

        public static StopState<T> GetStop<T>(this IGameStateMachine stateMachine) where T : SpinResponse =>
            stateMachine.GetState<StopState<T>>("Stop");

        public static InitToIdle<SpinResponse> GetInitToIdle(this IGameStateMachine stateMachine) =>
            stateMachine.GetTransition<InitToIdle<SpinResponse>>("InitGame", "Idle");

        /// <summary>A re-spin's stop (its request answered), on the re-spins' state machine.</summary>
        public static MakeRequestToStopRespins<SpinResponse> GetMakeRequestToStopRespins(this IGameStateMachine stateMachine) =>
            stateMachine.GetTransition<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop");

        /// <summary>The re-spins' end, by the name the slot state listener hears it under.</summary>
        public static ResponseState<SpinResponse> GetEndOfReSpins(this IGameStateMachine stateMachine) =>
            stateMachine.GetState<ResponseState<SpinResponse>>("EndOfRespins");
    }
}
