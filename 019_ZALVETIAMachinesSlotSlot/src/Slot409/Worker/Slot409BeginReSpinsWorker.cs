/*
 * Runs the start of a respin round as one awaited sequence. When the mystery icon controller
 * reports any replacement, it plays the scatter fly action, waits for the bowl win and then
 * replaces the icons. Otherwise it runs the scatter process. In both cases it ends by playing the
 * line action. Every wait is bound to the current stage's cancellation token, so cancelling the
 * stage ends the sequence.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Worker;

public class Slot409BeginReSpinsWorker : IWorker
{
    private readonly IStageHolder _stageHolder;
    private readonly Slot409ScatterExecutionController _scatterExecutionController;
    private readonly ISlotActionProvider _lineActionProvider;
    private readonly Slot409ScatController _scatController;
    private readonly Slot409MysteryIconsReplacementController _mysteryIconsReplacementController;
    private readonly Slot409BowlController _bowlController;
    private readonly IFramePulse _framePulse;

    public Slot409BeginReSpinsWorker(IStageHolder stageHolder,
        Slot409ScatterExecutionController scatterExecutionController,
        ISlotActionProvider lineActionProvider,
        Slot409ScatController scatController,
        Slot409MysteryIconsReplacementController mysteryIconsReplacementController,
        Slot409BowlController bowlController,
        IFramePulse framePulse)
    {
        _stageHolder = stageHolder;
        _scatterExecutionController = scatterExecutionController;
        _lineActionProvider = lineActionProvider;
        _scatController = scatController;
        _mysteryIconsReplacementController = mysteryIconsReplacementController;
        _bowlController = bowlController;
        _framePulse = framePulse;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        if (_mysteryIconsReplacementController.IsAnyReplacement())
        {
            // The stage token goes into the action, and WithCancellation also lets this await end
            // as soon as that token is cancelled.
            await _framePulse.StartActionAsync(_scatController.GetFlyAction(),
                    _stageHolder.CurrentStage.StageCancellationToken)
                .WithCancellation(_stageHolder.CurrentStage.StageCancellationToken);
            await _bowlController.WinAsync(_stageHolder.CurrentStage.StageCancellationToken);
            // The icon swap runs only after the fly action and the bowl win have both completed.
            _mysteryIconsReplacementController.ReplaceIcons();
        }
        else
        {
            await _scatterExecutionController.ExecuteScatProcessAsync(_stageHolder.CurrentStage.StageCancellationToken);
        }

        // The line action runs after either branch, so it always follows the mystery step or the
        // scatter step.
        await _framePulse.StartActionAsync(_lineActionProvider.GetAction(),
                _stageHolder.CurrentStage.StageCancellationToken)
            .WithCancellation(_stageHolder.CurrentStage.StageCancellationToken);
    }
}
