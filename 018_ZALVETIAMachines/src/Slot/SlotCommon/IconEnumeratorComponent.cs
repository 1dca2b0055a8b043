using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The enumerator that lays the server's icons on the reels: the slot's own, where the environment has none yet.</summary>
    public class IconEnumeratorComponent : EnvironmentComponent
    {
        /// <summary>The start's view, row by row (its initial reels; 424's enumerator lays its engines out on it).</summary>
        public virtual System.Collections.Generic.List<System.Collections.Generic.List<int>> GetInitialReels =>
            MachineEnvironment.ResponseWrapper?.REStartGameResponse?.InitialReels;

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.IconEnumerator ??= MachineEnvironment.SlotParams.CreateIconEnumerator();
            // The reels' engine lays its cells out over the strips when it starts, before the game starts on them:
            // the start response's strips until the game sets those it spins with.
            var strips = MachineEnvironment.ResponseWrapper?.REStartGameResponse?.SpinedReels;
            if (strips != null)
            {
                MachineEnvironment.IconEnumerator.SetSpinedReels(strips);
            }
        }
    }
}
