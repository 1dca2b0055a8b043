namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;

using Evtero.Events;

using ReelNetAPI;

/// <summary>
/// Carries a spin response to the transitions that decide on it.
/// </summary>
public class ResponseEvent<TResponse> : Event where TResponse : SpinResponse
{
    public ResponseEvent(TResponse response)
    {
        Response = response;
    }

    public TResponse Response { get; }
}
