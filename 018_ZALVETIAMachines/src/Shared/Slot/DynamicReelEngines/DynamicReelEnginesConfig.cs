using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.DynamicReelEngines
{
    /// <summary>
    /// A reel of a slot whose reels change their height from spin to spin, as one engine of the machine plays it:
    /// the reel's place and the icons it shows.
    /// </summary>
    public readonly record struct DynamicReelIndex(int ReelId, int IconsCountOnReel);

    /// <summary>
    /// A slot whose reels change their height from spin to spin, each reel of each height played by an engine of
    /// its own: the engine's id for each reel and height, and the stop's timings (ms).
    /// </summary>
    public class DynamicReelEnginesConfig
    {
        public Dictionary<int, DynamicReelIndex> DynamicReelEngineIndexByReelId { get; set; } = new Dictionary<int, DynamicReelIndex>();

        /// <summary>The wait between one engine's stop and the next's.</summary>
        public int SingleReelStopDelay { get; set; }

        /// <summary>The wait before the last spin's engines are put away for the new ones.</summary>
        public int PrevReelsDisableDelay { get; set; }
    }

    /// <summary>
    /// The config's engines both ways: a reel and height by the engine's id, and the engine's id by its reel and height.
    /// </summary>
    public class DynamicReelEnginesConfigController
    {
        public DynamicReelEnginesConfigController(DynamicReelEnginesConfig config)
        {
            DynamicReelEngineIndexByReelId = config.DynamicReelEngineIndexByReelId;
            ReelIdByDynamicReelEngineIndex = new Dictionary<DynamicReelIndex, int>();
            foreach (var engine in config.DynamicReelEngineIndexByReelId)
                ReelIdByDynamicReelEngineIndex[engine.Value] = engine.Key;
        }

        public IDictionary<int, DynamicReelIndex> DynamicReelEngineIndexByReelId { get; }

        public IDictionary<DynamicReelIndex, int> ReelIdByDynamicReelEngineIndex { get; }

        /// <summary>The ids of the engines that play the reel at the place given, one for each of its heights.</summary>
        public List<int> GetEngineIdsByReelPosition(int reelPosition)
        {
            return DynamicReelEngineIndexByReelId.Where(e => e.Value.ReelId == reelPosition).Select(e => e.Key).ToList();
        }
    }
}
