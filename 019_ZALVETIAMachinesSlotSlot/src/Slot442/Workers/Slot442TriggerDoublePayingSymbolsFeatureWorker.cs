/*
 * Plays the double-paying-symbols feature after a spin when its condition holds and fast spin is
 * off. Under fast spin, the regular stop worker plays the feature together with the stop action
 * instead, so the two workers split the cases between them. The condition is looked up once by
 * name, and both checks are made each time the worker runs.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442TriggerDoublePayingSymbolsFeatureWorker : IWorker
{
    private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
    private readonly ICondition _doublePaySymbolsFeature;

    public Slot442TriggerDoublePayingSymbolsFeatureWorker(
        IConditionProvider conditionProvider,
        Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
        ISlotFastSpinConditionProvider fastSpinConditionProvider)
    {
        _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
        _fastSpinConditionProvider = fastSpinConditionProvider;
        _doublePaySymbolsFeature = conditionProvider.GetCondition<ICondition>("IsDoublePayingSymbolFeature");
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        // If either check fails, the worker returns a completed task and plays nothing.
        if (!CanExecute())
        {
            return Task.CompletedTask;
        }

        // The feature task is returned, so the caller waits for it to finish.
        return _doublePayingSymbolsFeatureController.PlayFeatureAsync(token);
    }

    private bool CanExecute() => _doublePaySymbolsFeature.IsSatisfied() && !_fastSpinConditionProvider.IsFastSpinEnabled();
}
