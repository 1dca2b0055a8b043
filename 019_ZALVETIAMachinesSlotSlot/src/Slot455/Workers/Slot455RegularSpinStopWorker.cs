using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Workers
{
    /// <summary>
    /// The regular spin's stop (the machine's "SlotStop" worker, on the stop provider its module keys by the
    /// regular spin): unless fast spin is on, the landing animators read the response first; then the stop action
    /// plays until it ends or the token cancels, as the 4xx machines' stop workers play theirs.
    /// </summary>
    public class Slot455RegularSpinStopWorker : IWorker
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _slotActionProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot455RegularSpinStopWorker(IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators,
            IFramePulse framePulse,
            ISlotActionProvider slotActionProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (!_fastSpinConditionProvider.IsFastSpinEnabled())
                BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);

            return _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
        }
    }
}
