/*
 * Maps a re-spin engine's global index to its height, reel and line. It first removes the count of
 * dynamic engines placed before the re-spin engines. The rest is split into blocks of 18 per reel,
 * and each block is cut into sub-blocks of heights 6, 5, 4 and 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine
{
    public class Slot424ReelEngineHelper
    {
        private const int BatchSize = 18;
        private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;
        private readonly Slot424DefaultReSpinsConfig _reSpinsConfig;
        
        private readonly List<Slot424CycleRangeConfig> _cycleConfig = new List<Slot424CycleRangeConfig>();

        public Slot424ReelEngineHelper(DynamicReelEnginesConfig dynamicReelEnginesConfig, 
            Slot424DefaultReSpinsConfig reSpinsConfig)
        {
            _dynamicReelEnginesConfig = dynamicReelEnginesConfig;
            _reSpinsConfig = reSpinsConfig;

            _cycleConfig.Add(new Slot424CycleRangeConfig { Min = 0, Max = 5, Value = 6 });
            _cycleConfig.Add(new Slot424CycleRangeConfig { Min = 6, Max = 10, Value = 5 });
            _cycleConfig.Add(new Slot424CycleRangeConfig { Min = 11, Max = 14, Value = 4 });
            _cycleConfig.Add(new Slot424CycleRangeConfig { Min = 15, Max = 17, Value = 3 });
        }
        
        public int GetEngineSizeByIndex(int index)
        {
            // For example, with 5 dynamic engines, index 20 gives offset 15, which falls in 15..17
            // and yields height 3. A negative offset that is not a multiple of 18 matches no range
            // and returns -1.
            var engineIndex = (index - _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count) % BatchSize;

            foreach (var cycle in _cycleConfig)
            {
                if (engineIndex >= cycle.Min && engineIndex <= cycle.Max)
                {
                    return cycle.Value;
                }
            }
            
            return -1;
        }
        
        public int GetReelIndexForEngine(int engineId)
        {
            return (engineId - _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count) / BatchSize;
        }
        
        public int GetLineIndexForEngine(int engineId)
        {
            var engineIndex = engineId - _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count;
            var cyclesValuesArray = _reSpinsConfig.PossibleEngineRequests.ToArray();
            var index = 0;
            
            // Subtracts the PossibleEngineRequests sizes in turn, wrapping after the last, until
            // the rest fits the current size. For example, sizes 6, 5, 4, 3 and offset 13 leave 7,
            // then 2, so the line is 2. An empty list throws on the first read.
            while (engineIndex >= cyclesValuesArray[index])
            {
                engineIndex -= cyclesValuesArray[index];
                index = (index + 1) % cyclesValuesArray.Length;
            }
            
            return engineIndex;
        }
    }
}
