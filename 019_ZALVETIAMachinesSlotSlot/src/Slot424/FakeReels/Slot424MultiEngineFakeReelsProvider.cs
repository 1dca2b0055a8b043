/*
 * Supplies the fake reel strips for an engine index from the multi-game config. During free spins
 * it reads GameConfigs[index].FreeSpinConfig. In the base game it reads RegularSpinConfig, first
 * remapping any index beyond the dynamic engine map through the respins config. Each call returns
 * new nested lists built with ToList. Callers can therefore replace icons in them without changing
 * the config.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels
{
    public class Slot424MultiEngineFakeReelsProvider : IMultiEngineFakeReelsProvider, IFakeReelsProvider
    {
        private readonly IMultiGameConfig _multiGameConfigs;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly Slot424ReelEngineHelper _engineHelper;
        private readonly Slot424DefaultReSpinsConfig _reSpinsConfig;
        private readonly Shared.Slot.DynamicReelEngines.DynamicReelEnginesConfig _dynamicReelEngines;

        public Slot424MultiEngineFakeReelsProvider(ISlotStateProvider slotStateProvider, IMultiGameConfig multiGameConfigs, Slot424ReelEngineHelper engineHelper, Slot424DefaultReSpinsConfig reSpinsConfig, Shared.Slot.DynamicReelEngines.DynamicReelEnginesConfig dynamicReelEngines)
        {
            _slotStateProvider = slotStateProvider;
            _multiGameConfigs = multiGameConfigs;
            _engineHelper = engineHelper;
            _reSpinsConfig = reSpinsConfig;
            _dynamicReelEngines = dynamicReelEngines;
        }

        /// <summary>
        /// The single-engine interface is served from engine index 0.
        /// </summary>
        public List<List<int>> GetFakeReels()
        {
            return GetFakeReels(0);
        }

        public virtual List<List<int>> GetFakeReels(int index)
        {
            if (!_slotStateProvider.IsFreespins)
            {
                return GetFakeReelsBaseGame(index);
            }

            return GetFakeReelsFreeSpins(index);
        }

        private List<List<int>> GetFakeReelsFreeSpins(int index)
        {
            // No remapping happens here, so an index past the dynamic engine map reads GameConfigs
            // at that same index.
            return _multiGameConfigs.GameConfigs[index].FreeSpinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }

        private List<List<int>> GetFakeReelsBaseGame(int index)
        {
            var reelIndex = index;
            // With the twenty-entry map, indices 0 to 19 read GameConfigs directly. Index 20 is
            // first converted to an engine size by the helper, and that size is mapped to a config
            // index.
            if (index > _dynamicReelEngines.DynamicReelEngineIndexByReelId.Count - 1)
            {
                var engineSizeByIndex = _engineHelper.GetEngineSizeByIndex(index);
                reelIndex = _reSpinsConfig.EngineToConfigMapping[engineSizeByIndex];
            }
            
            return _multiGameConfigs.GameConfigs[reelIndex].RegularSpinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }
    }
}
