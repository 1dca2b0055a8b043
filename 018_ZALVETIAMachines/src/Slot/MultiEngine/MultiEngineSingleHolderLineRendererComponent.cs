using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The win lines' layer of a multi-engine slot in one holder for all its engines (written from 107's and 213's
    /// builders): the first engine's lines' holder (its convention's name with its index), else the animated icons'.
    /// </summary>
    public class MultiEngineSingleHolderLineRendererComponent : LineRendererComponent
    {
        protected override string HolderName =>
            (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiSlotParams.Params[0].ResourceConvention is MultiEngineResourceNameConvention convention
                ? string.Format(convention.LinesHolderName, 0)
                : base.HolderName;
    }
}
