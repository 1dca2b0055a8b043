using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>The watermarks a slot opens with: each one's item by its place (reel, line).</summary>
    public interface IWatermarkDataProvider<T>
    {
        IReadOnlyDictionary<Point, T> GetInitialWatermarks();
    }
}
