namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;


using Evtero.Fsm;

/// <summary>
/// A notification that contains details about state change
/// </summary>
public class StateTransitionNotification
{
    /// <summary>
    /// The current state ID
    /// </summary>
    public string CurrentStateId { get; set; }
    /// <summary>
    /// The status of the current state
    /// </summary>
    public StateStatus CurrentStateStatus { get; set; }
    /// <summary>
    /// The next state ID
    /// </summary>
    public string NextStateId { get; set; }
}
