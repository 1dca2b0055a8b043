/*
 * Builds one memory telemetry sample from the device's RAM figures and the .NET GC's latest memory
 * info, and adds derived growth and percentage values. Whether the provider is enabled is read
 * once from the dynamic config key telemetry:ram_enabled. GetData overrides the
 * TelemetryInfoProviderBase hook and uses that base's PreviousData to compute heap growth against
 * the prior sample.
 */
using System;
using System.Linq;
using ZALVETIA.Common.Analytics.Telemetry;
using ZALVETIA.Common.Analytics.Telemetry.Models;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Android.Common.Monitoring
{
    public class AndroidMemoryInfoProvider : TelemetryInfoProviderBase<MemoryInfoModel>
    {
        private readonly ILantavexDeviceInfo _deviceInfo;

        public AndroidMemoryInfoProvider(IDynamicConfig dynamicConfig, ILantavexDeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
            // Read only at construction, so later config changes do not alter IsEnabled here.
            IsEnabled = dynamicConfig.GetValueSafe<bool>("telemetry:ram_enabled");
        }

        /// <summary>
        /// Only the first three generation entries are used. Each entry gets GC.CollectionCount for
        /// its index (0, 1, 2) rather than data from the entry itself, and fewer than three entries
        /// gives an empty list.
        /// </summary>
        protected override MemoryInfoModel GetData()
        {
            // #GCGetGCMemoryInfo
            var gcMemoryInfo = GC.GetGCMemoryInfo();
            var ramUsed = _deviceInfo.RamUsageByApp;
            var ramAvailable = _deviceInfo.RamAvailable;
            var ramTotal = _deviceInfo.RamTotal;

            var currentMemoryInfoModel = new MemoryInfoModel
            {
                RamUsed = ramUsed,
                RamAvailable = ramAvailable,
                RamTotal = ramTotal,
                HeapSizeBytes = gcMemoryInfo.HeapSizeBytes,
                TotalCommitedBytes = gcMemoryInfo.TotalCommittedBytes,
                TotalAvailableBytes = gcMemoryInfo.TotalAvailableMemoryBytes,
                PromotedBytes = gcMemoryInfo.PromotedBytes,
                FragmentedBytes = gcMemoryInfo.FragmentedBytes,
                FinalizationPendingCount = gcMemoryInfo.FinalizationPendingCount
            };

            // #HeapGrowth
            var currentHeapSize = gcMemoryInfo.HeapSizeBytes;
            // On the first sample PreviousData is null, so the subtraction yields null and becomes
            // 0. With a 120 MB heap now and 100 MB before, the result is 20 MB; a shrinking heap
            // gives a negative value.
            currentMemoryInfoModel.HeapGrowthDiff = (currentHeapSize - PreviousData?.HeapSizeBytes) ?? 0;

            // #GenInfo
            currentMemoryInfoModel.GenInfos = gcMemoryInfo.GenerationInfo == null ||
                                              gcMemoryInfo.GenerationInfo.Length < 3
                ? []
                : gcMemoryInfo.GenerationInfo.Slice(0, 3).ToArray().Select((g, index) =>
                    new GenInfo
                    {
                        CollectionCount = GC.CollectionCount(index)
                    }).ToList();

            // #HeapUsagePercentage 
            currentMemoryInfoModel.TotalMemoryUsedPercentage = ramTotal == 0 ? 0 : (double)ramUsed / ramTotal * 100;

            // Gives the managed heap as a share of TotalAvailableMemoryBytes, so a 200 MB heap out
            // of 1000 MB gives 20. A zero divisor gives 0, the same guard used for the RAM and
            // fragmentation percentages.
            currentMemoryInfoModel.ManagedMemoryUsedPercentage =
                gcMemoryInfo.TotalAvailableMemoryBytes == 0
                    ? 0
                    : (double)gcMemoryInfo.HeapSizeBytes / gcMemoryInfo.TotalAvailableMemoryBytes * 100;

            // #FragmentationPercentage
            currentMemoryInfoModel.FragmentationPercentage = gcMemoryInfo.HeapSizeBytes == 0
                ? 0
                : gcMemoryInfo.FragmentedBytes * 100d / gcMemoryInfo.HeapSizeBytes;

            return currentMemoryInfoModel;
        }
    }
}
