using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>Makes a machine's anticipator for a reel that anticipates.</summary>
    public interface IReelAnticipatorFactory
    {
        Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token);
    }
}
