using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MegaWays;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.MegaWays
{
    /// <summary>
    /// The ways of the last spin (the start's before any spin): the product of the icons on each reel, taken
    /// once a spin and anew after a reset.
    /// </summary>
    public class Slot424MegaWaysDataProvider : IMegaWaysDataProvider
    {
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinProvider;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startProvider;
        private long? _waysCount;

        public Slot424MegaWaysDataProvider(IResponseProvider<Slot424MaasSpinModel> spinProvider,
            IResponseProvider<Slot424MaasStartGameModel> startProvider)
        {
            _spinProvider = spinProvider;
            _startProvider = startProvider;
        }

        public long GetMegaWaysCount()
        {
            var icons = (_spinProvider.Current?.WaysCountInfoModel ?? _startProvider.Current?.WaysCountInfoModel)?.IconsCountByReelPosition;
            _waysCount ??= icons == null || icons.Count == 0 ? 0 : icons.Values.Aggregate(1L, (ways, count) => ways * count);
            return _waysCount.Value;
        }

        public void Reset()
        {
            _waysCount = null;
        }
    }
}
