using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    /// <summary>
    /// First step of the stop chain: the award zone moves to, and takes the size of, the zone the spin's answer gives,
    /// before the reels stop in it (landing coins and scatters count in its cells).
    /// </summary>
    public class Slot417MoveAndResizeWorker : IWorker
    {
        /// <summary>In ms; invented, as the collect controller's resize lasts.</summary>
        private const int MoveAndResizeDuration = 500;

        private readonly IAwardZoneController _awardZoneController;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        private readonly IFramePulse _framePulse;

        public Slot417MoveAndResizeWorker(IAwardZoneController awardZoneController, AwardZoneDataProvider awardZoneDataProvider,
            IFramePulse framePulse)
        {
            _awardZoneController = awardZoneController;
            _awardZoneDataProvider = awardZoneDataProvider;
            _framePulse = framePulse;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var action = _awardZoneController.MoveAction(_awardZoneDataProvider.GetSpinAwardZone(), MoveAndResizeDuration);
            return _framePulse.StartActionSafeAsync(action, token).WithCancellation(token);
        }
    }
}
