using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot355
{
    /// <summary>
    /// The 355 family's engines: one regular engine a cell, its parameters' regular engines listed row by row
    /// (the cell at a place on the view is the regular engine at that place).
    /// </summary>
    public class Slot355ReelEngineHelper : IReelEngineHelper
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly ISlot355ParamsConfig _paramsConfig;

        public Slot355ReelEngineHelper(IMultiReelEngine multiReelEngine, ISlot355ParamsConfig paramsConfig)
        {
            _multiReelEngine = multiReelEngine;
            _paramsConfig = paramsConfig;
        }

        public ZALVETIA.Machines.Core.ReelEngine GetEngine(int engineIndex)
        {
            return _multiReelEngine.ReelEngines[engineIndex];
        }

        public ZALVETIA.Machines.Core.ReelEngine GetEngine(int reel, int line)
        {
            return GetEngine(_paramsConfig.RegularEnginesIndexes[GetPosition(reel, line)]);
        }

        public List<int> GetEngineIndexes(int reel)
        {
            return Enumerable.Range(0, _paramsConfig.LineCount)
                .Select(line => _paramsConfig.RegularEnginesIndexes[GetPosition(reel, line)])
                .ToList();
        }

        public int GetPosition(int reel, int line)
        {
            return line * _paramsConfig.ReelCount + reel;
        }

        public bool HasEngines => _multiReelEngine.ReelEngines?.Count > 0;
    }
}
