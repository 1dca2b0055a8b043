using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>
    /// One reel's anticipation, made when the reel anticipates: its anticipator is asked of the provider, started, and
    /// ended once it has started (each step does nothing where the one before it gave no anticipator).
    /// </summary>
    public class ReelAnticipatorController
    {
        private readonly int _reelIndex;
        private readonly IAnticipationProvider _anticipationProvider;
        private readonly CancellationToken _token;
        private IReelAnticipator _anticipator;
        private bool _started;

        public ReelAnticipatorController(int reelIndex, IAnticipationProvider anticipationProvider, CancellationToken token)
        {
            _reelIndex = reelIndex;
            _anticipationProvider = anticipationProvider;
            _token = token;
        }

        public async Task TryCreateAnticipatorAsync()
        {
            if (_anticipator == null && _anticipationProvider.HasAnticipation(_reelIndex))
            {
                _anticipator = await _anticipationProvider.GetAnticipationAsync(_reelIndex, _token);
            }
        }

        public void TryStartAnticipation()
        {
            if (_anticipator == null || _started)
            {
                return;
            }

            _anticipator.StartAnticipation();
            _started = true;
        }

        public void TryEndAnticipation()
        {
            if (!_started)
            {
                return;
            }

            _anticipator.EndAnticipation();
            _started = false;
        }
    }
}
