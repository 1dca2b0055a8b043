/*
 * Runs the stop of a regular spin. With fast spin on, it skips landing animations and runs the
 * stop action alongside the double-paying-symbols feature when that condition holds. Otherwise it
 * first hands the current and previous responses to the landing animators, then runs the stop
 * action alone. Together with the trigger worker that plays the same feature only when fast spin
 * is off, the feature is played on the stop path in either mode.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442RegularSpinStopWorker : IWorker
{
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
    private readonly IList<ILandingAnimator> _landingAnimators;
    private readonly IFramePulse _framePulse;
    private readonly ISlotActionProvider _slotActionProvider;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
    /// <summary>
    /// This is looked up once in the constructor and checked again each time the worker runs.
    /// </summary>
    private readonly ICondition _doublePaySymbolsFeature;

    public Slot442RegularSpinStopWorker(
        IResponseProvider<SpinResponse> responseProvider,
        IList<ILandingAnimator> landingAnimators,
        IFramePulse framePulse,
        ISlotActionProvider slotActionProvider,
        ISlotFastSpinConditionProvider fastSpinConditionProvider,
        Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
        IConditionProvider conditionProvider)
    {
        _responseProvider = responseProvider;
        _landingAnimators = landingAnimators;
        _framePulse = framePulse;
        _slotActionProvider = slotActionProvider;
        _fastSpinConditionProvider = fastSpinConditionProvider;
        _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
        _doublePaySymbolsFeature = conditionProvider.GetCondition<ICondition>("IsDoublePayingSymbolFeature");
    }

    /// <summary>
    /// On fast spin, landing animations are skipped and the double paying symbols feature, when the
    /// spin triggered it, runs together with the stop action.
    /// </summary>
    public Task DoWorkAsync(CancellationToken token)
    {
        if (_fastSpinConditionProvider.IsFastSpinEnabled())
        {
            // Task.WhenAll completes only when both the stop action and the feature, or the
            // completed placeholder, are done; each is started immediately.
            return Task.WhenAll(
                _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token),
                _doublePaySymbolsFeature.IsSatisfied()
                    ? _doublePayingSymbolsFeatureController.PlayFeatureAsync(token)
                    : Task.CompletedTask);
        }

        // Landing animators get the previous response along with the current one, and they run
        // before the stop action starts.
        ProcessResponse(_responseProvider.Current, _responseProvider.Previous);

        // Without fast spin, the feature is not played here, which leaves it to the separate
        // trigger worker.
        return _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
    }

    /// <summary>
    /// This delegates to the shared static helper with this worker's animator list.
    /// </summary>
    private void ProcessResponse(SpinResponse response, SpinResponse previous) =>
        BaseLandingAnimator.ProcessResponse(response, previous, _landingAnimators);
}
