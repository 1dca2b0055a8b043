using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;

namespace ZALVETIA.Machines.Shared.Slot.SlotMode
{
    /// <summary>
    /// The engines of a game mode as the slot switcher's config lists them, ordered by where each lies on the
    /// view (its mapping's row, then its reel), so that the first is the top row's.
    /// </summary>
    public class DefaultModeEnginesProvider : ISlotModeEnginesProvider
    {
        private readonly IList<int> _engineIndexes;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineReelMapping _reelMapping;

        public DefaultModeEnginesProvider(int slotMode, ISlotSwitcherEngineConfig switcherConfig,
            IMultiReelEngine multiReelEngine, IMultiEngineReelMapping reelMapping,
            IResponseProvider<SpinResponse> spinResponseProvider)
        {
            SlotMode = slotMode;
            _engineIndexes = switcherConfig.GetModeEngineIndexes(slotMode);
            _multiReelEngine = multiReelEngine;
            _reelMapping = reelMapping;
        }

        /// <summary>The game mode the engines play in.</summary>
        public int SlotMode { get; }

        public IList<IReelEngine> ReelEngines => _engineIndexes
            .OrderBy(i => Bounds(i).Y).ThenBy(i => Bounds(i).X)
            .Select(i => (IReelEngine)_multiReelEngine.ReelEngines[i])
            .ToList();

        private Evtero.Rectangle Bounds(int engineIndex)
        {
            var mappings = _reelMapping?.ReelMappings;
            return mappings != null && engineIndex < mappings.Count ? mappings[engineIndex].Bounds : default;
        }
    }
}
