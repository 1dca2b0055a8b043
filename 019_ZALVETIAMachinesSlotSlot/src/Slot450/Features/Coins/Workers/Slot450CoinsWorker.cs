/*
 * Runs the coin step of a spin. With fast spin on, it only processes static coins. Otherwise it
 * processes coins, passing whether free spins are active, and then awards them, one after the
 * other.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Processors;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Workers;

public class Slot450CoinsWorker : IWorker
{
    private readonly ICondition _isFreeSpins;
    private readonly ICondition _isFastSpin;
    private readonly ISlot450CoinsProcessor _coinsProcessor;
    private readonly ISlot450CoinsAwardController _awardController;
    private readonly IStageHolder _stageHolder;

    public Slot450CoinsWorker(
        ISlot450CoinsProcessor coinsProcessor,
        ISlot450CoinsAwardController awardController,
        IConditionProvider conditionProvider,
        IStageHolder stageHolder)
    {
        _coinsProcessor = coinsProcessor;
        _awardController = awardController;
        _stageHolder = stageHolder;
        // Both conditions are looked up by name once here, but they are evaluated on every
        // DoWorkAsync call.
        _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        _isFastSpin = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        if (_isFastSpin.IsSatisfied())
        {
            // This path uses the current stage's cancellation token instead of the token passed
            // in, and it is not wrapped in WithCancellation.
            await _coinsProcessor.ProcessStaticCoinsAsync(_stageHolder.CurrentStage.StageCancellationToken);
        }
        else
        {
            await _coinsProcessor.ProcessCoinsAsync(token, _isFreeSpins.IsSatisfied()).WithCancellation(token);
            // Awarding starts only after coin processing has completed.
            await _awardController.AwardCoinsAsync(token).WithCancellation(token);
        }
    }
}
