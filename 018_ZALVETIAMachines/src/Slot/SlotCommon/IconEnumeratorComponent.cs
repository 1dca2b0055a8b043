using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The enumerator that lays the server's icons on the reels: the slot's own, where the environment has none yet.</summary>
    public class IconEnumeratorComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.IconEnumerator ??= MachineEnvironment.SlotParams.CreateIconEnumerator();
        }
    }
}
