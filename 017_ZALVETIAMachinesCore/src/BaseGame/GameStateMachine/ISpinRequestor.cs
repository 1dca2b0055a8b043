namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine;

using System.Threading.Tasks;

using ReelNetAPI;

/// <summary>
/// Sends the spin request; a null response leaves the request pending.
/// </summary>
public interface ISpinRequestor<TResponse> where TResponse : SpinResponse
{
    Task<TResponse> DoRequest();
}
