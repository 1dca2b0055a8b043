using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The win lines' layer of a multi-engine slot (used by 200's, 107's and 213's builders): in its first engine's lines
    /// holder ("lines_holder_0" by the engines' naming), where the engines draw their lines, else the animated icons'.
    /// </summary>
    public class MultiEngineLineRendererComponent : LineRendererComponent
    {
        protected override string HolderName =>
            (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiSlotParams.Params[0].ResourceConvention is MultiEngineResourceNameConvention convention
                ? string.Format(convention.LinesHolderName, 0)
                : base.HolderName;
    }
}
