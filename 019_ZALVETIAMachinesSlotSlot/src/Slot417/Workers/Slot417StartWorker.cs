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
    /// The game's start (the init's and the recoveries' step beside the first time intro and the top tapes): the award
    /// zone shown at rest where the start-game answer puts it. A reading of its name: no file says more.
    /// </summary>
    public class Slot417StartWorker : IWorker
    {
        private readonly IAwardZoneController _awardZoneController;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        private readonly IFramePulse _framePulse;

        public Slot417StartWorker(IAwardZoneController awardZoneController, AwardZoneDataProvider awardZoneDataProvider, IFramePulse framePulse)
        {
            _awardZoneController = awardZoneController;
            _awardZoneDataProvider = awardZoneDataProvider;
            _framePulse = framePulse;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var action = _awardZoneController.ResetAction(_awardZoneDataProvider.GetSpinAwardZone());
            return _framePulse.StartActionSafeAsync(action, token).WithCancellation(token);
        }
    }
}
