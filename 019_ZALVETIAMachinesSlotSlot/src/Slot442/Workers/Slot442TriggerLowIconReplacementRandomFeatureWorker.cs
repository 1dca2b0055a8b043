/*
 * Plays the low-icon-replacement feature through its controller when the named condition holds and
 * fast spin is off. The condition is looked up once in the constructor and checked on each run
 * together with the fast-spin flag. When either check fails, the worker completes at once;
 * otherwise it returns the feature task so the caller waits for the whole replacement.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.LowIconReplacement.Controller;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442TriggerLowIconReplacementRandomFeatureWorker : IWorker
{
    private readonly Slot442LowIconReplacementFeatureController _lowIconReplacementFeatureController;
    private readonly ICondition _isLowIconReplacementFeature;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

    public Slot442TriggerLowIconReplacementRandomFeatureWorker(
        IConditionProvider conditionProvider,
        Slot442LowIconReplacementFeatureController lowIconReplacementFeatureController,
        ISlotFastSpinConditionProvider fastSpinConditionProvider)
    {
        _lowIconReplacementFeatureController = lowIconReplacementFeatureController;
        _fastSpinConditionProvider = fastSpinConditionProvider;
        _isLowIconReplacementFeature = conditionProvider.GetCondition<ICondition>("IsLowIconReplacementFeature");
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        if (!CanExecute())
        {
            return Task.CompletedTask;
        }

        // The worker's token is passed straight to the controller.
        return _lowIconReplacementFeatureController.PlayFeatureAsync(token);
    }

    /// <summary>
    /// Both checks are made on each run, so a change in fast-spin mode between spins takes effect
    /// on the next run.
    /// </summary>
    private bool CanExecute() => _isLowIconReplacementFeature.IsSatisfied() && !_fastSpinConditionProvider.IsFastSpinEnabled();
}
