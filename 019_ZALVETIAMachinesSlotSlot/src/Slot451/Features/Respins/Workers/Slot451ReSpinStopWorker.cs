using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Workers
{
    /// <summary>
    /// A re-spin's stop, under the name 451's re-spins module registers: 424's (the landings of the answer against the one
    /// before, then the stop action).
    /// </summary>
    public class Slot451ReSpinStopWorker : Slot424ReSpinStopWorker
    {
        public Slot451ReSpinStopWorker(IFramePulse framePulse, ISlotActionProvider actionProvider,
            IResponseProvider<SpinResponse> responseProvider, IList<ILandingAnimator> landingAnimators)
            : base(framePulse, actionProvider, responseProvider, landingAnimators)
        {
        }
    }
}
