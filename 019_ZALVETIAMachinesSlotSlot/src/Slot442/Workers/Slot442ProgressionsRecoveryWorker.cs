/*
 * Restores the bowl and free-spin meter progress displays by calling the bowl update and meter
 * reset, each with a true flag, under the current stage's token. Neither returned task is awaited,
 * so the worker completes at once. The catch sees only an OperationCanceledException thrown
 * synchronously by the calls themselves, not one raised later inside the running tasks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Meter;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442ProgressionsRecoveryWorker : IWorker
{
    private readonly Slot442BowlController _bowlController;
    private readonly Slot442MeterController _fsMeterController;
    private readonly IStageHolder _stageHolder;

    public Slot442ProgressionsRecoveryWorker(Slot442BowlController bowlController, IStageHolder stageHolder, Slot442MeterController fsMeterController)
    {
        _bowlController = bowlController;
        _stageHolder = stageHolder;
        _fsMeterController = fsMeterController;
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        try
        {
            // The stage token is used here, not the worker's token, so these updates follow the
            // stage's lifetime.
            _bowlController.UpdateBowlsAsync(_stageHolder.CurrentStage.StageCancellationToken, true);
            _fsMeterController.ResetMeterAsync(true, _stageHolder.CurrentStage.StageCancellationToken);
        }
        catch (OperationCanceledException)
        {
            // ignored
        }

        return Task.CompletedTask;
    }
}
