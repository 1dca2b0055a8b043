namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;

using Evtero.Events;

/// <summary>
/// The player asks for a spin.
/// </summary>
public class SpinEvent : Event
{
}

/// <summary>
/// An auto spin asks for the next spin.
/// </summary>
public class AutoSpinEvent : Event
{
}

/// <summary>
/// The player asks the reels to stop at once.
/// </summary>
public class StopEvent : Event
{
}
