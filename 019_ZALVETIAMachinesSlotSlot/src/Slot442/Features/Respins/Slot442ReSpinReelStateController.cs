/*
 * Resets reel contents when re-spin mode starts and ends on a multi-engine reel setup.
 * ClearReelsAsync finds the switcher entry for the re-spin game mode and writes the empty icon
 * into every reel of each engine that entry lists. FillMainEngineReelWithRandomRegularIconsAsync
 * fills every cell of the regular engine with regular icons. Both return the double-paying-symbols
 * controller's cleanup task, so a caller that awaits them also waits for that cleanup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Ext.Utils;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442ReSpinReelStateController
{
    private readonly IMultiReelEngine                          _multiReelEngine;
    private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
    private readonly Slot442MainConfig                         _mainConfig;

    public Slot442ReSpinReelStateController(
        IMultiReelEngine    multiReelEngine,
        Slot442MainConfig   mainConfig,
        Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController)
    {
        _multiReelEngine    = multiReelEngine;
        _mainConfig         = mainConfig;
        _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
    }

    public Task ClearReelsAsync(CancellationToken token)
    {
        // First throws if no switcher entry has the re-spin mode, so that entry must be
        // configured.
        var indices = _mainConfig.SwitcherConfig.SlotSwitchers.First(s => s.GameMode == _mainConfig.SwitcherConfig.ReSpinMode).EngineIndexes;
        
        foreach (var engineIndex in indices)
        {
            var reelEngine = _multiReelEngine.ReelEngines[engineIndex];
            for (var reelId = 0; reelId < reelEngine.ReelConfig.ReelCount; reelId++)
            {
                var iconId = _mainConfig.Icons.EmptyIconId;
                SetIconId(engineIndex, reelId, iconId);
            }
        }

        return _doublePayingSymbolsFeatureController.CleanupAsync(token);
    }

    public Task FillMainEngineReelWithRandomRegularIconsAsync(CancellationToken token)
    {
        try
        {
            var reelEngine = _multiReelEngine.ReelEngines[_mainConfig.ParamsConfig.RegularEngineIndex];
            for (var reelId = 0; reelId < reelEngine.ReelConfig.ReelCount; ++reelId)
            {
                for (var lineId = 0; lineId < reelEngine.ReelConfig.LineCount; ++lineId)
                {
                    // Each cell gets its own RandomElement draw from the regular icon list.
                    reelEngine.SetIconId(reelId, lineId, _mainConfig.Icons.RegularIcons.RandomElement());
                }
            }
        }
        catch (Exception)
        {
        }
        // Because the exception is caught above, cleanup is still started even if the fill threw
        // partway through.
        return _doublePayingSymbolsFeatureController.CleanupAsync(token);
    }

    public void SetIconId(int engineIndex, int reelId, int iconId)
    {
        try
        {
            var reelEngine = _multiReelEngine.ReelEngines[engineIndex];
            reelEngine.SetIconId(reelId, 0, iconId);
            reelEngine.SetIconId(reelId, 1, iconId);
            reelEngine.SetIconId(reelId, 2, iconId);
            reelEngine.SetIconId(reelId, 3, iconId);
            reelEngine.SetIconId(reelId, 4, iconId);
        }
        catch (Exception)
        {
        }
    }
}
