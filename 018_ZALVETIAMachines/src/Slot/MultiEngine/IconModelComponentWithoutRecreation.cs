using ReelsEngine;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>The icon models of a multi-engine slot whose engines all share the slot's one model (none made again an engine).</summary>
    public class IconModelComponentWithoutRecreation : MultiEngineIconModelComponent
    {
        protected override IIconModel CreateCurrentIconModel(int engineIndex)
        {
            return MachineEnvironment.IconModel;
        }
    }
}
