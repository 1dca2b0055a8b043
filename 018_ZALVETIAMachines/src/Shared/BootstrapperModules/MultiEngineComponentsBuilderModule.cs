namespace ZALVETIA.Machines.Shared.BootstrapperModules
{
    /// <summary>
    /// The components of a machine with several reel engines, for the container-built builders: the game
    /// state machine's set, whose reel engine, icon model and spin animations the machine's own module
    /// registers in their multi-engine forms.
    /// </summary>
    public class MultiEngineComponentsBuilderModule : DynamicGameStateMachineBuilderModule
    {
    }
}
