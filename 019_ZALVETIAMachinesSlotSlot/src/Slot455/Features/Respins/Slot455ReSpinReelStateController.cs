using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins;

/// <summary>
/// Puts the reels in the state a re-spins round needs: the re-spins' engines blank (the empty icon) where the
/// sticky icons land, and the regular engine back on random regular icons when the round ends.
/// </summary>
public class Slot455ReSpinReelStateController
{
    private readonly IMultiReelEngine _multiReelEngine;
    private readonly Slot455MainConfig _mainConfig;

    public Slot455ReSpinReelStateController(IMultiReelEngine multiReelEngine, Slot455MainConfig mainConfig)
    {
        _multiReelEngine = multiReelEngine;
        _mainConfig = mainConfig;
    }

    /// <summary>
    /// Every icon of the re-spins mode's engines becomes the empty one; forced (a restored round), the icons
    /// the reels brake onto are set whether or not the reels have stopped.
    /// </summary>
    public void ClearReels(bool force)
    {
        var switcher = _mainConfig.SwitcherConfig;
        foreach (var engineIndex in switcher.GetModeEngineIndexes(switcher.ReSpinMode))
        {
            SetAll(_multiReelEngine.ReelEngines[engineIndex], () => _mainConfig.Icons.EmptyIconId, force);
        }
    }

    public void FillMainEngineReelWithRandomRegularIcons()
    {
        SetAll(_multiReelEngine.ReelEngines[_mainConfig.ParamsConfig.RegularEngineIndex],
            () => _mainConfig.Icons.RegularIcons.RandomElement(), false);
    }

    private static void SetAll(IReelEngine reelEngine, System.Func<int> iconId, bool force)
    {
        for (var reel = 0; reel < reelEngine.ReelConfig.ReelCount; reel++)
        {
            for (var line = 0; line < reelEngine.ReelConfig.LineCount; line++)
            {
                if (force)
                {
                    reelEngine.ForceSetIconId(reel, line, iconId());
                }
                else
                {
                    reelEngine.SetIconId(reel, line, iconId());
                }
            }
        }
    }
}
