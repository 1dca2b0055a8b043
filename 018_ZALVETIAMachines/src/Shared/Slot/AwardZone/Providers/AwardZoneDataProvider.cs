using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Providers
{
    /// <summary>
    /// The award zone the current spin stands at (the start-game answer's before any spin), and the engines of its
    /// cells, where landing coins and scatters count.
    /// </summary>
    public class AwardZoneDataProvider
    {
        private readonly IResponseProvider<ISpinAwardZoneResponse> _spinAwardZoneProvider;
        private readonly IResponseProvider<IStartGameAwardZoneResponse> _startGameAwardZoneProvider;
        private readonly IReelEngineHelper _reelEngineHelper;

        public AwardZoneDataProvider(IResponseProvider<ISpinAwardZoneResponse> spinAwardZoneProvider,
            IResponseProvider<IStartGameAwardZoneResponse> startGameAwardZoneProvider, IReelEngineHelper reelEngineHelper)
        {
            _spinAwardZoneProvider = spinAwardZoneProvider;
            _startGameAwardZoneProvider = startGameAwardZoneProvider;
            _reelEngineHelper = reelEngineHelper;
        }

        public AwardZoneModel GetSpinAwardZone()
        {
            return _spinAwardZoneProvider.Current?.AwardZone ?? _startGameAwardZoneProvider.Current?.AwardZone;
        }

        public List<int> GetActiveLandingCoinsPositions() => GetAwardZonePositions();

        public List<int> GetActiveLandingScatPositions() => GetAwardZonePositions();

        /// <summary>The engines of the zone's cells (a square of its size from its line and reel).</summary>
        private List<int> GetAwardZonePositions()
        {
            var awardZone = GetSpinAwardZone();
            if (awardZone == null)
            {
                return new List<int>();
            }
            return (from line in Enumerable.Range(awardZone.Location.X, awardZone.Size)
                    from reel in Enumerable.Range(awardZone.Location.Y, awardZone.Size)
                    select _reelEngineHelper.GetEngineIndexes(reel)[line]).ToList();
        }
    }
}
