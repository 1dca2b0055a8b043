namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot221 game components: the game state machine's set (its own classes are its wheel's stop
    /// sector selection, which no component of its set takes).
    /// </summary>
    public class Slot221Builder : CommonGameStateMachineBuilder
    {
    }
}
