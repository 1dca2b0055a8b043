using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>
    /// A spin game state machine with a respin round: the transition that ends the round back to idle.
    /// </summary>
    public interface IRespinsStateMachine<TResponse> : IGameStateMachine<TResponse> where TResponse : SpinResponse
    {
        EndRespinsToIdle<TResponse> EndRespinsToIdle { get; }
    }
}
