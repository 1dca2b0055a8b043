/*
 * Clears the re-spin reels. For each engine used by the ReSpins mode or the ExtendedReSpins mode,
 * rows 0 and 1 of every reel are set to the configured empty re-spin icon id.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins
{
    public class Slot414ReSpinReelStateController : ISlot414ReSpinReelStateController
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly Slot414SwitcherConfig _switcherConfig;
        private readonly Slot367IconsConfig _iconsConfig;

        public Slot414ReSpinReelStateController(
            IMultiReelEngine multiReelEngine,
            Slot414SwitcherConfig switcherConfig,
            Slot367IconsConfig iconsConfig)
        {
            _multiReelEngine = multiReelEngine;
            _switcherConfig = switcherConfig;
            _iconsConfig = iconsConfig;
        }

        public void CleanReels()
        {
            // The modes' engines are the switcher config's interface's (a default member, not the class's).
            ISlotSwitcherEngineConfig modes = _switcherConfig;
            IEnumerable<int> engineIndexes = modes.GetModeEngineIndexes(_switcherConfig.ReSpinsEngineIndex);
            // Union drops engine indexes that both modes share, so each engine is cleared once.
            engineIndexes = engineIndexes.Union(modes.GetModeEngineIndexes(_switcherConfig.ExtendedReSpinsEngineIndex));
            foreach (var engineIndex in engineIndexes)
            {
                var reelEngine = _multiReelEngine.ReelEngines[engineIndex];
                // Only rows 0 and 1 are written; any further rows of a reel keep their icons.
                for (var i = 0; i < reelEngine.ReelConfig.ReelCount; i++)
                {
                    reelEngine.SetIconId(i, 0, _iconsConfig.RespinEmptyIconId);
                    reelEngine.SetIconId(i, 1, _iconsConfig.RespinEmptyIconId);
                }
            }
        }
    }
}
