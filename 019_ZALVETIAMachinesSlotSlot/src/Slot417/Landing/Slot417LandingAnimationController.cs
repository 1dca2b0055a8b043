using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Landing
{
    /// <summary>
    /// The landed coins and scatters that count for nothing, dimmed once the slot has stopped: a coin (bonus icon) or
    /// scatter stopped on a regular engine out of the award zone's active cells shows its dimmed icon (its id plus the
    /// params' offset), its animations stopped, as the award zone's icons' visibility processor dims them on an
    /// immediate stop.
    /// </summary>
    public class Slot417LandingAnimationController
    {
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IAwardZoneParams _awardZoneParams;

        public Slot417LandingAnimationController(IReelEngineHelper reelEngineHelper, AwardZoneDataProvider awardZoneDataProvider,
            IGraphicsSlotParams slotParams, IAwardZoneParams awardZoneParams)
        {
            _reelEngineHelper = reelEngineHelper;
            _awardZoneDataProvider = awardZoneDataProvider;
            _slotParams = slotParams;
            _awardZoneParams = awardZoneParams;
        }

        public Task DimAllInactiveLandedIconsAsync(CancellationToken token)
        {
            var activeCoins = _awardZoneDataProvider.GetActiveLandingCoinsPositions();
            var activeScats = _awardZoneDataProvider.GetActiveLandingScatPositions();
            foreach (var engineIndex in _awardZoneParams.RegularEnginesIndexes)
            {
                if (token.IsCancellationRequested)
                {
                    return Task.FromCanceled(token);
                }

                var engine = _reelEngineHelper.GetEngine(engineIndex);
                var iconId = engine.GetStopedIconIndex(0, 0);
                if (_slotParams.BonusIcons.Any(icon => icon.IconIndex == iconId) && !activeCoins.Contains(engineIndex)
                    || _slotParams.ScatterIcons.Any(icon => icon.IconIndex == iconId) && !activeScats.Contains(engineIndex))
                {
                    engine.StopAllAnimations();
                    engine.ForceSetIconId(0, 0, iconId + _awardZoneParams.IconIdColorToDimOffset);
                }
            }

            return Task.CompletedTask;
        }
    }
}
