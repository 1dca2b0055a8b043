/*
 * Keeps the latest spin response and the one before it. SetResponse overwrites only the current
 * one, while PushResponse shifts it back first; pushing A then B leaves previous A and current B.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine;

using ReelNetAPI;

public class ResponseHolder<TResponse> where TResponse : SpinResponse
{
    public TResponse? CurrentResponse { get; private set; }
    public TResponse? PreviousResponse { get; private set; }

    public void SetResponse(TResponse response)
    {
        CurrentResponse = response;
    }

    public void PushResponse(TResponse response)
    {
        PreviousResponse = CurrentResponse;
        CurrentResponse = response;
    }
}
