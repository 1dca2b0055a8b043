using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    /// <summary>
    /// What a view of machine 152's progress panel is made with (164's domino panel and map popup make it with their
    /// machine's environment, the feature's timer and the feature's engine): its callers read its timer.
    /// </summary>
    public class Slot152ProgressPanelViewParameters
    {
        public Slot152ProgressPanelViewParameters(MachineEnvironment machineEnvironment, Slot152ProgressFeatureTimer timer, int engineIndex)
        {
            Timer = timer;
        }

        public Slot152ProgressFeatureTimer Timer { get; }
    }
}
