using Evtero.Ext;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins;

/// <summary>
/// The reels' state around a re-spins round (as 455's): the machine's
/// re-spins mode names no engines of its own, so its rounds play on the regular engine, which goes back on random regular
/// icons as the round ends or a restored one starts over the last answer.
/// </summary>
public class Slot451ReSpinReelStateController
{
    private readonly IMultiReelEngine _multiReelEngine;
    private readonly Slot451MainConfig _mainConfig;

    public Slot451ReSpinReelStateController(IMultiReelEngine multiReelEngine, Slot451MainConfig mainConfig)
    {
        _multiReelEngine = multiReelEngine;
        _mainConfig = mainConfig;
    }

    public void FillMainEngineReelWithRandomRegularIcons()
    {
        var reelEngine = _multiReelEngine.ReelEngines[_mainConfig.ParamsConfig.RegularEngineIndex];
        for (var reel = 0; reel < reelEngine.ReelConfig.ReelCount; reel++)
        {
            for (var line = 0; line < reelEngine.ReelConfig.LineCount; line++)
            {
                reelEngine.SetIconId(reel, line, _mainConfig.Icons.RegularIcons.RandomElement());
            }
        }
    }
}
