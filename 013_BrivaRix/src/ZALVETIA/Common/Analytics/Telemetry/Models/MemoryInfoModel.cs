/*
 * Holds one memory sample as plain settable values and renders it as a single log line. GenInfo
 * carries a per-generation collection count, which that line joins with slashes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Common.Analytics.Telemetry.Models
{
    /// <summary>
    /// One sample of the app's memory: the device's RAM and the managed heap after the last
    /// collection.
    /// </summary>
    public class MemoryInfoModel
    {
        public long RamUsed { get; set; }
        public long RamAvailable { get; set; }
        public long RamTotal { get; set; }
        public long HeapSizeBytes { get; set; }
        public long TotalCommitedBytes { get; set; }
        public long TotalAvailableBytes { get; set; }
        public long PromotedBytes { get; set; }
        public long FragmentedBytes { get; set; }
        public long FinalizationPendingCount { get; set; }
        public long HeapGrowthDiff { get; set; }
        public List<GenInfo> GenInfos { get; set; }
        public double TotalMemoryUsedPercentage { get; set; }
        public double ManagedMemoryUsedPercentage { get; set; }
        public double FragmentationPercentage { get; set; }

        /// <summary>
        /// Percentages print with one decimal place (F1), so 42.345 shows as 42.3. A null GenInfos
        /// prints an empty collections part instead of throwing.
        /// </summary>
        public override string ToString() =>
            $"RAM used {RamUsed} of {RamTotal} ({TotalMemoryUsedPercentage:F1} %), available {RamAvailable}; heap {HeapSizeBytes} " +
            $"(growth {HeapGrowthDiff}, {ManagedMemoryUsedPercentage:F1} % of {TotalAvailableBytes}), committed {TotalCommitedBytes}, " +
            $"promoted {PromotedBytes}, fragmented {FragmentedBytes} ({FragmentationPercentage:F1} %), finalization pending {FinalizationPendingCount}; " +
            $"collections {string.Join("/", GenInfos?.Select(g => g.CollectionCount) ?? Enumerable.Empty<int>())}";
    }

    /// <summary>
    /// The order of the entries in GenInfos sets the order of the counts in the joined line, so
    /// counts 12, 3 and 1 print as 12/3/1.
    /// </summary>
    public class GenInfo
    {
        public int CollectionCount { get; set; }
    }
}
