/*
 * Plays the scattered-random-wilds feature through its controller when the named condition holds
 * and fast spin is off. The condition is looked up once during construction, and the check is made
 * again each time the worker runs. When the check fails, it returns a completed task; otherwise it
 * returns the feature task so the caller waits until the wilds have played out.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds.Controller;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442TriggerScatteredRandomWildsRandomFeatureWorker : IWorker
{
    private readonly Slot442ScatteredRandomWildsController _scatteredRandomWildsController;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
    private ICondition _isScatteredRandomWildsFeature;

    public Slot442TriggerScatteredRandomWildsRandomFeatureWorker(
        IConditionProvider conditionProvider,
        Slot442ScatteredRandomWildsController scatteredRandomWildsController,
        ISlotFastSpinConditionProvider fastSpinConditionProvider)
    {
        _scatteredRandomWildsController = scatteredRandomWildsController;
        _fastSpinConditionProvider = fastSpinConditionProvider;
        _isScatteredRandomWildsFeature = conditionProvider.GetCondition<ICondition>("IsScatteredRandomWildsFeature");
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        if (!CanExecute())
        {
            return Task.CompletedTask;
        }

        // The controller receives the worker's own token, so cancellation reaches the feature.
        return _scatteredRandomWildsController.PlayFeatureAsync(token);
    }

    /// <summary>
    /// Under fast spin the feature is skipped here whether or not its condition holds.
    /// </summary>
    private bool CanExecute() => _isScatteredRandomWildsFeature.IsSatisfied() && !_fastSpinConditionProvider.IsFastSpinEnabled();
}
