using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine
{
    /// <summary>
    /// The game state machine of a machine with re-spins (its behaviours the re-spins' ones): the transition that
    /// ends the round back to idle, as the reels engine's re-spins state machine gives it.
    /// </summary>
    public interface IRespinsStateMachine<TResponse> : IGameStateMachine<TResponse> where TResponse : SpinResponse
    {
        EndRespinsToIdle<TResponse> EndRespinsToIdle { get; }
    }
}
