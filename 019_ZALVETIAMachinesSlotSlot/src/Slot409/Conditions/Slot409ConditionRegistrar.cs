/*
 * Registers this slot's named conditions with the condition provider so other components can query
 * them by string key. Most are composed from generic spin-response conditions (free spins,
 * re-spins, re-spin mode id) and bound to the response provider. Others are plain funcs that read
 * the start-game response when no current spin response exists. Per-grid conditions read the
 * re-spin counters tagged GRID_0 and GRID_1, and position conditions ask the single- or
 * double-grid sticky-icon controllers whether a cell on an engine's line holds an icon. These
 * controllers are resolved only when such a condition is evaluated.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Conditions;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Conditions;

internal class Slot409ConditionRegistrar(
    IResponseProvider<Slot409MaasSpinModel> spinModel,
    Slot409DoubleRsCounterProvider rsCounterProvider,
    Slot409ParamsConfig paramsConfig,
    Slot409SwitcherConfig switcherConfig,
    IResponseProvider<SpinResponse> responseProvider,
    IStartGameResponseProvider startGameResponseProvider,
    // Lazy: the grids' sticky controllers are built from the slot's params, which read the conditions.
    System.Lazy<DefaultStickyIconsCompositeReelController> compositeReelDoubleController,
    System.Lazy<DefaultStickyIconsCompositeReelController> compositeReelSingleController,
    IMultiReelEngine multiReelEngine)
        : IConditionRegistrar
{
    /// <summary>
    /// Falls back to the start-game response's spin response when the provider has no previous
    /// response, so callers get a value even before the first spin.
    /// </summary>
    private SpinResponse PrevSpinResponse => responseProvider.Previous ?? (SpinResponse)startGameResponseProvider.Response.SpinResponse;
    /// <summary>
    /// Same fallback as above, applied to the current response.
    /// </summary>
    private SpinResponse CurrentSpinResponse => responseProvider.Current ?? (SpinResponse)startGameResponseProvider.Response.SpinResponse;

    public void RegisterConditions(IConditionProvider conditionProvider)
    {
        // Bound to the response provider so the scatter check reads whatever response is current
        // when it is queried, not when it is registered.
        var isScatter = new IsScatter<SpinResponse>().WrapWithProvider(responseProvider);

        var freeSpinsCondition = new IsFreeSpins<SpinResponse>();
        var freeSpinsStartCondition = new IsFreeSpinsStart<SpinResponse>();
        var freeSpinsEndCondition = new IsFreeSpinsEnd<SpinResponse>();
        var inFreeSpins = freeSpinsCondition.Or(freeSpinsCondition).Or(freeSpinsEndCondition);

        var reSpinsCondition = new IsReSpins<SpinResponse>();
        var isRegularSpin = new IsRegularSpin<SpinResponse>(
            freeSpinsCondition,
            reSpinsCondition);
        // Mode ids are grouped in pairs below: 0 or 1 feed the single-grid conditions, and 2 or 3
        // feed the double-grid ones.
        var isRegularMode = new IsReSpinModeId<SpinResponse>(0);
        var isSingleRsMode = new IsReSpinModeId<SpinResponse>(1);
        var isDoubleRsMode = new IsReSpinModeId<SpinResponse>(2);
        var isAltMode = new IsReSpinModeId<SpinResponse>(3);
        var reSpinEndCondition = new IsReSpinsEnd<SpinResponse>();
        var isReSpins = new IsReSpins<SpinResponse>();
        var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();
        // Ignores both arguments. It is true only while the provider has no current response and
        // the start-game response already has a positive ReSpinCount, so a session loaded during
        // re-spins still counts as being in re-spins.
        var isTriggerRsFromFs = new ResponseFuncCondition<SpinResponse>((p, _) => responseProvider.Current == null
            && startGameResponseProvider.Response.SpinResponse.ReSpinCount > 0);
        var isReSpinsStart = new IsReSpinsStart<SpinResponse>();

        var isReSpinsAny = isReSpins.Or(isReSpinsEnd).Or(isTriggerRsFromFs);

        var isReSpinsAnyWithoutStart = isReSpinsAny.ToResponseCondition();

        // A grid-mode condition needs both a matching mode id and some re-spin state (active,
        // ending, or restored from the start-game response); the mode id alone is not enough.
        var isSingleRsGridMode = isRegularMode.Or(isSingleRsMode).And(isReSpinsAnyWithoutStart).ToResponseCondition();
        var isDoubleRsGridMode = isDoubleRsMode.Or(isAltMode).And(isReSpinsAnyWithoutStart).ToResponseCondition();

        conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpin.ToResponseCondition());
        conditionProvider.RegisterCondition("IsScatter", isScatter);

        var isTriggerSingleRsFromFs =
            isRegularMode.Or(isSingleRsMode)
                .And(inFreeSpins)
                .And(isReSpinsStart);

        var isTriggerDoubleRsFromFs =
            isDoubleRsMode.Or(isAltMode)
                .And(inFreeSpins)
                .And(isReSpinsStart);

        var isSingleRsFromFs =
            isRegularMode.Or(isSingleRsMode)
                .And(inFreeSpins);

        var isDoubleRsFromFs =
            isDoubleRsMode.Or(isAltMode)
                .And(inFreeSpins);

        // Example: TotalFreeSpins 8, TotalReSpins 3, ReSpinCount 3 and a non-null second argument
        // give true. Any zero total, or a ReSpinCount of 2, gives false.
        var isLastSpinFromLegacyS350 = new ResponseFuncCondition<SpinResponse>((c,p) =>
            c.TotalFreeSpins > 0
                && c.TotalReSpins > 0
                && c.TotalReSpins == c.ReSpinCount
                && p != null);

        conditionProvider.RegisterCondition("IsTriggerSingleRsFromFs", isTriggerSingleRsFromFs.ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsTriggerDoubleRsFromFs", isTriggerDoubleRsFromFs.ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsTriggerRsFromFs", isTriggerSingleRsFromFs.Or(isTriggerDoubleRsFromFs).ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsSingleRsFromFs", isSingleRsFromFs.ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsDoubleRsFromFs", isDoubleRsFromFs.ToWrappedShortCondition(responseProvider));
        // Free spins count here only when re-spins are not running, unless the combined
        // free-spin/re-spin case above matches.
        conditionProvider.RegisterCondition("IsFreeSpinMode", freeSpinsCondition
            .And(reSpinsCondition.GetInverted())
            .Or(isLastSpinFromLegacyS350)
            .ToResponseCondition());

        conditionProvider.RegisterCondition("IsFreeSpins", freeSpinsCondition.WrapWithProvider(responseProvider));
        // When Current is null, the lifted comparison with null is false, so the start-game
        // response decides, but only while the spin model also has no current value.
        conditionProvider.RegisterCondition("IsFreeSpinsActive", new FuncCondition(
            () => responseProvider.Current?.TotalFreeSpins > 0
                || (startGameResponseProvider.Response.SpinResponse.TotalFreeSpins > 0 && spinModel.Current == null)));
        conditionProvider.RegisterCondition("IsFreeSpinsStart", freeSpinsStartCondition.WrapWithProvider(responseProvider));
        conditionProvider.RegisterCondition("IsFreeSpinsEnd", freeSpinsEndCondition.WrapWithProvider(responseProvider));
        conditionProvider.RegisterCondition("IsFreeSpinsStart", new ResponseFuncCondition<SpinResponse>((c, p) => c.FreeSpins.Count > 0 && p?.FreeSpins.Count == 0).WrapWithProvider(responseProvider));
        conditionProvider.RegisterCondition("IsAnyRsOnFs", new FuncCondition(() => responseProvider.Current.TotalReSpins > 0 && responseProvider.Current.TotalFreeSpins > 0));
        conditionProvider.RegisterCondition("IsAnyRs", new FuncCondition(() => responseProvider.Current.TotalReSpins > 0));
        conditionProvider.RegisterCondition("IsEndOfRsAndAndOfFs", new FuncCondition(() => responseProvider.Current.TotalReSpins > 0 && responseProvider.Current.TotalFreeSpins > 0 && responseProvider.Current.FreeSpins.Count == 0 && responseProvider.Current.ReSpinCount == 0));
        conditionProvider.RegisterCondition("IsRegularRsMode", isRegularMode.Or(isSingleRsMode).ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsDoubleRsMode", isDoubleRsMode.Or(isAltMode).ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsSingleRsGridMode", isSingleRsGridMode);
        conditionProvider.RegisterCondition("IsDoubleRsGridMode", isDoubleRsGridMode);
        conditionProvider.RegisterCondition("IsReSpinsStart", isReSpinsStart.ToWrappedShortCondition(responseProvider));
        conditionProvider.RegisterCondition("IsAnyRsWithoutStart", isReSpinsAnyWithoutStart.ToWrappedShortCondition(responseProvider));

        // Previous and current counters are read per grid tag, so one grid can finish its re-spins
        // before the other.
        var isPrevLeftSlotFinished = new FuncCondition(() => rsCounterProvider.GetPrevCounterByTag("GRID_0").ReSpinCount == 0);
        var isPrevRightSlotFinished = new FuncCondition(() => rsCounterProvider.GetPrevCounterByTag("GRID_1").ReSpinCount == 0);
        var isCurrentLeftSlotFinished = new FuncCondition(() => rsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount == 0);
        var isCurrentRightSlotFinished = new FuncCondition(() => rsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount == 0);

        // The composite is rebuilt inside the lambda on each evaluation. Example: previous count 2
        // and current count 0 give true, because this is the spin where the grid finishes; current
        // count 1 gives true; previous 0 and current 0 give false.
        var isNotFinishedWithFirstFinishedSpinLeftSlot = new FuncCondition(() => isPrevLeftSlotFinished.GetInverted().And(isCurrentLeftSlotFinished)
            .Or(isCurrentLeftSlotFinished.GetInverted()).IsSatisfied());

        var isNotFinishedWithFirstFinishedSpinRightSlot = new FuncCondition(() => isPrevRightSlotFinished.GetInverted().And(isCurrentRightSlotFinished)
            .Or(isCurrentRightSlotFinished.GetInverted()).IsSatisfied());

        // Takes the engine index first and the reel index second, matching the method's
        // parameters.
        var isIconExistsOnPositionDoubleRsCond = new FuncCondition<int, int>(IsIconExistsOnPositionForDoubleRs);
        var isLineFullForDoubleRs = new FuncCondition<int>(IsLineFullForDoubleRs);

        conditionProvider.RegisterCondition("IsCurrentLeftSlotFinished", isCurrentLeftSlotFinished);
        conditionProvider.RegisterCondition("IsCurrentRightSlotFinished", isCurrentRightSlotFinished);
        conditionProvider.RegisterCondition("IsNotFinishedWithFirstFinishedSpinLeftSlot", isNotFinishedWithFirstFinishedSpinLeftSlot);
        conditionProvider.RegisterCondition("IsNotFinishedWithFirstFinishedSpinRightSlot", isNotFinishedWithFirstFinishedSpinRightSlot);
        conditionProvider.RegisterCondition("IsIconExistsOnPositionDoubleRs", isIconExistsOnPositionDoubleRsCond);
        conditionProvider.RegisterCondition("IsLineFullForDoubleRs", isLineFullForDoubleRs);

        // Shown when neither free spins nor re-spins run, when free spins end, or when re-spins
        // end outside free spins.
        conditionProvider.RegisterCondition("ShouldShowFastSpinButton", freeSpinsCondition
            .GetInverted()
            .And(reSpinsCondition.GetInverted())
            .Or(freeSpinsEndCondition)
            .Or(reSpinEndCondition.And(inFreeSpins.GetInverted()))
            .ToWrappedShortCondition(responseProvider));

        var isIconExistsOnPositionSingleRsCond = new FuncCondition<int, int>(IsIconExistsOnPositionForSingleRs);
        var isLineFullForRegularRs = new FuncCondition<int>(IsLineFullForRegularRs);

        conditionProvider.RegisterCondition("IsIconExistsOnPositionSingleRs", isIconExistsOnPositionSingleRsCond);
        conditionProvider.RegisterCondition("IsLineFullForSingleRs", isLineFullForRegularRs);
    }

    /// <summary>
    /// The engine's controller is cast to StickyIconController, so a controller of another type
    /// throws InvalidCastException. Reading Value builds the lazy controller on the first call.
    /// </summary>
    private bool IsIconExistsOnPositionForSingleRs(int engineIndex, int reelIndex)
    {
        return ((StickyIconController)compositeReelSingleController.Value.GetController(engineIndex)).IsExists(GetPosition(reelIndex, engineIndex));
    }

    /// <summary>
    /// The first coordinate is the reel index, and the second is the line assigned to this engine
    /// in the switcher config. A missing engine index in that map makes the lookup fail.
    /// </summary>
    private Point GetPosition(int reelIndex, int engineIndex)
    {
        return new Point(reelIndex, switcherConfig.LineIndexByEngineIndex[engineIndex]);
    }

    /// <summary>
    /// Checks every reel 0..ReelCount-1 of this engine's own reel config at the engine's line.
    /// Enumerable.All returns true on an empty range, so a ReelCount of 0 reports a full line.
    /// </summary>
    private bool IsLineFullForRegularRs(int engineIndex)
    {
        return Enumerable
            .Range(0, multiReelEngine.ReelEngines[engineIndex].InternalConfig.ReelCount)
            .All(i => ((StickyIconController)compositeReelSingleController.Value.GetController(engineIndex))
                .IsExists(GetPosition(i, engineIndex)));
    }

    /// <summary>
    /// Uses the double-grid controller and the offset position, so the same reel index can point to
    /// different cells than in the single-grid check.
    /// </summary>
    private bool IsIconExistsOnPositionForDoubleRs(int engineIndex, int reelIndex)
    {
        var point = GetPositionForDouble(reelIndex, engineIndex);

        return ((StickyIconController)compositeReelDoubleController.Value.GetController(engineIndex)).IsExists(point);
    }

    /// <summary>
    /// Same full-line test as the single-grid version, but each reel position is mapped through
    /// GetPositionForDouble and checked on the double-grid controller.
    /// </summary>
    private bool IsLineFullForDoubleRs(int engineIndex)
    {
        return Enumerable
            .Range(0, multiReelEngine.ReelEngines[engineIndex].InternalConfig.ReelCount)
            .All(i => ((StickyIconController)compositeReelDoubleController.Value.GetController(engineIndex))
                .IsExists(GetPositionForDouble(i, engineIndex)));
    }

    /// <summary>
    /// For engine indices above 9, the column is shifted right by paramsConfig.ReelCount; the row
    /// lookup is the same in both branches. Example: engineIndex 10, reelIndex 2 and ReelCount 5
    /// give column 7, while engineIndex 9 keeps column 2.
    /// </summary>
    private Point GetPositionForDouble(int reelIndex, int engineIndex)
    {
        if (engineIndex > 9)
        {
            return new Point(reelIndex + paramsConfig.ReelCount, switcherConfig.LineIndexByEngineIndex[engineIndex]);
        }

        return new Point(reelIndex, switcherConfig.LineIndexByEngineIndex[engineIndex]);
    }
}
