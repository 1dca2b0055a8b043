using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>A component that runs its own part of the game after a spin, one runner after another.</summary>
    public interface IRunnerComponent
    {
        void Run(Awaiter<bool> awaiter = null);
    }
}
