using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>
    /// A reel's anticipation as its controller works it out, its anticipator made by the machine's factory; none
    /// (a null anticipator) where the reel anticipates nothing or no controller is joined yet.
    /// </summary>
    public class AnticipationProvider : IAnticipationProvider
    {
        private readonly IReelAnticipatorFactory _anticipatorFactory;
        private IAnticipationController _controller;

        public AnticipationProvider(IReelAnticipatorFactory anticipatorFactory)
        {
            _anticipatorFactory = anticipatorFactory;
        }

        public void SetController(IAnticipationController controller)
        {
            _controller = controller;
        }

        public bool HasAnticipation(int reelIndex)
        {
            return _controller?.GetResult(reelIndex) != null;
        }

        public virtual async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
        {
            var result = _controller?.GetResult(reelIndex);
            return result == null ? new NullReelAnticipator() : await _anticipatorFactory.CreateAsync(result, token);
        }
    }
}
