using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>A re-spins counter that a feature sets back up (the re-spins left raised again), shown as it resets.</summary>
    public interface ICustomReSpinsResetIndicatorController : ICustomReSpinsIndicatorController
    {
        /// <summary>The value the counter shows.</summary>
        int CurrentDisplayValue { get; }

        void PlayResetIndicator(int value);

        Task PlayResetIndicatorAsync(CancellationToken token, int value);
    }
}
