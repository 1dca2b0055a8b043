/*
 * Plays the sticky tall wild controller's feature when the full-reel-wilds condition holds and
 * fast spin is off. The condition is looked up once by name in the constructor; both checks are
 * made each time the worker runs, and the returned feature task lets the caller wait for the whole
 * feature.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.StickyTallWild.Controller;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442TriggerFullReelWildsRandomFeatureWorker : IWorker
{
    private readonly Slot442StickyTallWildController _tallWildController;
    private readonly ICondition _isFullReelWildsFeature;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

    public Slot442TriggerFullReelWildsRandomFeatureWorker(
        IConditionProvider conditionProvider,
        Slot442StickyTallWildController tallWildController,
        ISlotFastSpinConditionProvider fastSpinConditionProvider)
    {
        _tallWildController = tallWildController;
        _fastSpinConditionProvider = fastSpinConditionProvider;
        _isFullReelWildsFeature = conditionProvider.GetCondition<ICondition>("IsFullReelWildsFeature");
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        // Under fast spin this worker plays nothing, even if the feature condition holds.
        if (!CanExecute())
        {
            return Task.CompletedTask;
        }

        // The controller receives the worker's token, so cancelling the token reaches the feature.
        return _tallWildController.PlayFeatureAsync(token);
    }

    private bool CanExecute() => _isFullReelWildsFeature.IsSatisfied() && !_fastSpinConditionProvider.IsFastSpinEnabled();
}
