/*
 * Picks the fake reel strips for a game config index. While the respin tag is set, it returns a
 * single respin strip. Otherwise it returns free-spin strips when the current spin response has
 * free spins left, and base-game strips when it has none. Custom requests use the main config's
 * stacked-reel strips instead when the stacked symbol condition holds. Config strips from the
 * multi-game config are copied into new lists with ToList. The parameterless overload always uses
 * index 0 and never asks for custom reels.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public class Slot442FakeReelsProvider : ISlot442CustomFakeReelsProvider
    {
        public Slot442FakeReelsProvider(IConditionProvider conditionProvider,
            IResponseProvider<Slot442MaasSpinModel> responseProvider,
            Slot442MainConfig mainConfig,
            IMultiGameConfig multiGameConfigs,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _responseProvider = responseProvider;
            _mainConfig = mainConfig;
            _multiGameConfigs = multiGameConfigs;
            _sharedDataStorage = sharedDataStorage;

            // The condition is looked up once here and evaluated again on every custom reel
            // request.
            _isStackedSymbolRandomFeature = conditionProvider.GetCondition<ICondition>("IsStackedSymbolFeature");
        }

        public List<List<int>> GetFakeReels()
        {
            return GetDefaultFakeReels(0, false);
        }

        public List<List<int>> GetFakeReels(int index, bool isCustomFakeReels)
        {
            return _sharedDataStorage.ContainsTag("RespinModeFakeReels")
                ? GetFakeReelsReSpins(index)
                : GetDefaultFakeReels(index, isCustomFakeReels);
        }

        /// <summary>
        /// Returns a list with exactly one strip, chosen by the counter Id stored at game start.
        /// For example, a stored Id of 2 at index 1 gives
        /// GameConfigs[1].ReSpinConfig.SpinedReels[2]. The stacked-reel feature is not consulted
        /// here.
        /// </summary>
        private List<List<int>> GetFakeReelsReSpins(int index)
        {
            return new List<List<int>>
            {
                _multiGameConfigs.GameConfigs[index].ReSpinConfig
                    .SpinedReels[_sharedDataStorage.Get<int>("RespinModeFakeReels")]
                    .ToList()
            };
        }

        private List<List<int>> GetDefaultFakeReels(int index, bool isCustomFakeReels)
        {
            // With no current response, the null-conditional makes the comparison null > 0, which
            // is false. So the base-game strips are used, as they are when the free spin count is
            // 0.
            return _responseProvider.Current?.CurrentFreeSpinCount > 0
                ? GetFakeReelsFreeSpins(index, isCustomFakeReels)
                : GetFakeReelsBaseGame(index, isCustomFakeReels);
        }

        private List<List<int>> GetFakeReelsFreeSpins(int index, bool isCustomFakeReels)
        {
            return !IsStackedSymbolRandomFeature(isCustomFakeReels)
                ? _multiGameConfigs.GameConfigs[index].FreeSpinConfig.SpinedReels.Select(l => l.ToList()).ToList()
                : _mainConfig.StackedReelsFeatureConfig.FSStackedReels;
        }

        private List<List<int>> GetFakeReelsBaseGame(int index, bool isCustomFakeReels)
        {
            return !IsStackedSymbolRandomFeature(isCustomFakeReels)
                ? _multiGameConfigs.GameConfigs[index].RegularSpinConfig.SpinedReels.Select(l => l.ToList()).ToList()
                : _mainConfig.StackedReelsFeatureConfig.BaseStackedReels;
        }

        /// <summary>
        /// Short-circuiting means the condition is only evaluated when custom reels were requested.
        /// A plain request never gets stacked strips.
        /// </summary>
        private bool IsStackedSymbolRandomFeature(bool isCustomFakeReels)
        {
            return isCustomFakeReels && _isStackedSymbolRandomFeature.IsSatisfied();
        }

        private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
        private readonly Slot442MainConfig _mainConfig;
        private readonly IMultiGameConfig _multiGameConfigs;

        private readonly ICondition _isStackedSymbolRandomFeature;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
    }
}
