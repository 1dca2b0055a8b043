using Evtero;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper
{
    /// <summary>
    /// The single-cell engines stand last among the slot's engines, one a cell, row by row (after the engines
    /// that play the whole area), as the machines' parameters map them.
    /// </summary>
    public class DefaultMultiReelEngineHelper : IMultiReelEngineHelper
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly int _reelCount;
        private readonly int _lineCount;

        public DefaultMultiReelEngineHelper(IMultiReelEngine multiReelEngine, int reelCount, int lineCount)
        {
            _multiReelEngine = multiReelEngine;
            _reelCount = reelCount;
            _lineCount = lineCount;
        }

        /// <summary>The index of the first cell's engine (the engines are made when the slot starts, after this helper).</summary>
        private int FirstCellEngine => _multiReelEngine.ReelEngines.Count - _reelCount * _lineCount;

        public int GetEngineIndex(int reel, int line)
        {
            return FirstCellEngine + line * _reelCount + reel;
        }

        public ZALVETIA.Machines.Core.ReelEngine GetEngine(Point iconPosition)
        {
            return _multiReelEngine.ReelEngines[GetEngineIndex(iconPosition.X, iconPosition.Y)];
        }

        public Point GetReelEnginePointLocation(int engineIndex)
        {
            var cell = engineIndex - FirstCellEngine;
            return new Point(cell % _reelCount, cell / _reelCount);
        }
    }
}
