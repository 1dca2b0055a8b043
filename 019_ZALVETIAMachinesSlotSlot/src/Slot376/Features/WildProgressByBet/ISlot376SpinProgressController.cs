/*
 * Adds to 261's controller the steps Slot376ProgressComponent calls at start, on a bet change and
 * after each spin.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>Slot376's wild progress by bet, as its progress component drives it.</summary>
    public interface ISlot376SpinProgressController : ISlot261SpinProgressController
    {
        /// <summary>
        /// Called at start and on each bet change.
        /// </summary>
        Task SetBetStateAsync(double betValue, CancellationToken token);

        /// <summary>
        /// isFs is true during free spins.
        /// </summary>
        Task UpdateStateAsync(CancellationToken token, bool isFs);

        /// <summary>
        /// Called before the size is recalculated.
        /// </summary>
        void UpdateModel();

        Task TriggerWildsAsync(CancellationToken token);

        /// <summary>
        /// The last of the steps after a spin.
        /// </summary>
        Task ResetProgressAsync(CancellationToken cancellationToken);
    }
}
