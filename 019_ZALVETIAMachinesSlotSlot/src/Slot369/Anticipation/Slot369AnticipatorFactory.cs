using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Anticipation
{
    /// <summary>
    /// The anticipation its builder's AnticipationComponent plays (for its module, as 408's without its sound): the
    /// anticipated reel of its one engine spins on at the anticipation's speed where the result anticipates one of its
    /// icons; nothing otherwise.
    /// </summary>
    public class Slot369AnticipatorFactory : IReelAnticipatorFactory
    {
        private readonly IList<int> _anticipationIconIds;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IReelEngine _engine;

        public Slot369AnticipatorFactory(IList<int> anticipationIconIds, IAnticipationConfig anticipationConfig, IReelEngine engine)
        {
            _anticipationIconIds = anticipationIconIds;
            _anticipationConfig = anticipationConfig;
            _engine = engine;
        }

        public Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (!_anticipationIconIds.Intersect(result.AnticipatedIcons).Any())
            {
                return Task.FromResult<IReelAnticipator>(new NullReelAnticipator());
            }

            return Task.FromResult<IReelAnticipator>(new ReelAccelerateAnticipator(_engine, result.ReelIndex, _anticipationConfig.SpinSpeed,
                _anticipationConfig.AccelerationDuration));
        }
    }
}
