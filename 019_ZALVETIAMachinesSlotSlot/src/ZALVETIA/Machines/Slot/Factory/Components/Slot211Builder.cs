namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot211 game components: the game state machine's set (its own class is its change-bet
    /// popup, which no component of its set shows).
    /// </summary>
    public class Slot211Builder : CommonGameStateMachineBuilder
    {
    }
}
