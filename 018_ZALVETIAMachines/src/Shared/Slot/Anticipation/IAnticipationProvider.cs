using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>Whether a reel of the spin that plays now anticipates, and its anticipator.</summary>
    public interface IAnticipationProvider
    {
        bool HasAnticipation(int reelIndex);

        Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token);

        /// <summary>The controller whose anticipation it gives (the anticipation component joins them).</summary>
        void SetController(IAnticipationController controller);
    }
}
