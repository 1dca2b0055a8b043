/*
 * Stops the reels after a spin request. Unless fast spin is enabled, it first feeds the current
 * and previous responses to the landing animators. It then plays the stop action on the frame
 * pulse. If starting that action throws, it opens the something-went-wrong popup instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Worker;

public class Slot409MakeRequestToStopWorker : IWorker
{
    private readonly IList<ILandingAnimator> _landingAnimators;
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly IFramePulse _framePulse;
    private readonly IMachineOpenPopupManager _machineOpenPopupManager;
    private readonly ISlotActionProvider _stopActionProvider;
    private readonly FastSpinDataProvider _fastSpinDataProvider;

    public Slot409MakeRequestToStopWorker(IList<ILandingAnimator> landingAnimators,
        IResponseProvider<SpinResponse> responseProvider,
        IFramePulse framePulse,
        IMachineOpenPopupManager machineOpenPopupManager,
        ISlotActionProvider stopActionProvider,
        FastSpinDataProvider fastSpinDataProvider)
    {
        _landingAnimators = landingAnimators;
        _responseProvider = responseProvider;
        _framePulse = framePulse;
        _machineOpenPopupManager = machineOpenPopupManager;
        _stopActionProvider = stopActionProvider;
        _fastSpinDataProvider = fastSpinDataProvider;
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        // With fast spin enabled, the landing animators get no response data for this stop.
        if(!_fastSpinDataProvider.IsFastSpinFeatureEnabled)
            BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);

        try
        {
            // The method is not async, so this catch only sees exceptions thrown synchronously by
            // GetAction or while starting the action; a fault of the returned task goes to the
            // caller.
            return _framePulse.StartActionSafeAsync(_stopActionProvider.GetAction(), token).WithCancellation(token);
        }
        catch (Exception)
        {
            return ShowSomethingWentWrongPopup(token);
        }
    }

    private Task ShowSomethingWentWrongPopup(CancellationToken token)
    {
        // Unit.Nothing is passed as the popup's input, and the popup's exit is stored in history.
        return _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(Unit.Nothing,
            token, storeExitInHistory: true);
    }
}
