namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Machine 82's builder, on which 95's builder stands (95 gives its own parameters and scatter pay). No file holds
    /// any other class of machine 82, so nothing sets it apart from the common game state machine builder.
    /// </summary>
    public class Slot82Builder : CommonGameStateMachineBuilder
    {
    }
}
