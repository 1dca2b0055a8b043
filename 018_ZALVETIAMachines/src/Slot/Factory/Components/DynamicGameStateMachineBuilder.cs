namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// A game state machine's component set whose spin animations a machine picks one by one (regular, scatter,
    /// free spins and bonus spins); they are built after the rest, as the common game state machine builder builds them.
    /// </summary>
    public class DynamicGameStateMachineBuilder : CommonGameStateMachineBuilder
    {
    }
}
