/*
 * Runs the win-line action from WinLineActionFactory on the frame pulse and handles how it ends.
 * Cancellation ends the work quietly. Any other exception is logged as a slot error, and an error
 * popup is shown. After the popup the method throws OperationCanceledException, which reaches the
 * caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using JetBrains.Annotations;
using Evtero;
using Evtero.Ext;
using Slots.Common.Analytics.EventStreaming;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers;

[UsedImplicitly]
public class Slot424WinLinesWorker : IWorker
{
    private readonly IFramePulse _framePulse;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly IMachineOpenPopupManager _machineOpenPopupManager;
    private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

    public Slot424WinLinesWorker(IFramePulse framePulse, WinLineActionFactory winLineFactory, IMachineOpenPopupManager machineOpenPopupManager, IFeaturesErrorsEventStream featuresErrorsEventStream)
    {
        _framePulse = framePulse;
        _winLineFactory = winLineFactory;
        _machineOpenPopupManager = machineOpenPopupManager;
        _featuresErrorsEventStream = featuresErrorsEventStream;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        try
        {
            await _framePulse.StartActionSafeAsync(_winLineFactory.Create(), token);
            // Turns a cancellation noticed after the action returns into an exception, so it takes
            // the same quiet path as cancellation during the action.
            token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Only the exception's message and the exception itself are logged, under the
            // SlotUnknownError type.
            _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.SlotUnknownError, ex.Message, ex);
            await ShowSomethingWentWrongPopup(token);
        }
    }

    private async Task ShowSomethingWentWrongPopup(CancellationToken token)
    {
        await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(Unit.Nothing, token);
        // Thrown from inside the catch block, so it is not caught by this method's own handler and
        // leaves DoWorkAsync as a cancellation once the popup call has returned.
        throw new OperationCanceledException();
    }
}
