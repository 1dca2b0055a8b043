using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Progress
{
    /// <summary>The puzzle progressive as a regular spin moved it, until its popup has shown it (null: none waits).</summary>
    public class Slot311RegularStateUpdateProgress
    {
        public ProgressiveState Progress { get; private set; }

        public void SetProgress(ProgressiveState progress)
        {
            Progress = progress;
        }
    }
}
