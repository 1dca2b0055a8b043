namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;

using System;

using ReelNetAPI;

/// <summary>
/// A state of the game that knows the responses it is entered and left with.
/// </summary>
public interface IState<TResponse> where TResponse : SpinResponse
{
    string Id { get; }

    TResponse? CurrentResponse { get; }

    TResponse? PreviousResponse { get; }

    /// <summary>
    /// Raised with the current and the previous response.
    /// </summary>
    event Action<TResponse?, TResponse?> ParamedEntering;

    event Action<TResponse?, TResponse?> ParamedEntered;

    event Action<TResponse?, TResponse?> ParamedExited;
}
