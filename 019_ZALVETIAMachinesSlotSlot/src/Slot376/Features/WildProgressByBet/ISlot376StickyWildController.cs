using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>The wilds a completed progress sticks on the reels.</summary>
    public interface ISlot376StickyWildController
    {
        Task CreateIconsAsync(CancellationToken token);

        Task RunAnimationAsync(string animation, CancellationToken token);

        void DisposeObjects();
    }
}
