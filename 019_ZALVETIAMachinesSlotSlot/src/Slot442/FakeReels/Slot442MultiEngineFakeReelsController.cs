/*
 * Rebuilds the fake reel strips for every engine of the current mode. UpdateFakeReels takes the
 * re-spin mode's engine set from the switcher config when the shared data storage holds the
 * RespinModeFakeReels tag, and the base game's set otherwise. For each engine it gets the
 * provider's strips and, in re-spin mode, swaps mystery icon ids for a randomly chosen mapped id.
 * It then transposes the strips and hands them to that engine's icon enumerator.
 */
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Ext.Utils;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public class Slot442MultiEngineFakeReelsController : IFakeReelsController
    {
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly ISlot442CustomFakeReelsProvider _fakeReelsProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly Slot442MainConfig _mainConfig;
        /// <summary>
        /// Maps a mystery icon id to the ids it may turn into; ids that are not keys here are left
        /// as they are.
        /// </summary>
        private readonly Dictionary<int, List<int>> _mysteryIconMapping;

        public Slot442MultiEngineFakeReelsController
        (
            IMultiEngineIconEnumerators iconEnumerators,
            ISlot442CustomFakeReelsProvider fakeReelsProvider,
            ISlotSharedDataStorage sharedDataStorage,
            Slot442MainConfig mainConfig,
            Dictionary<int, List<int>> mysteryIconMapping
        )
        {
            _iconEnumerators = iconEnumerators;
            _fakeReelsProvider = fakeReelsProvider;
            _mysteryIconMapping = mysteryIconMapping;
            _mainConfig = mainConfig;
            _sharedDataStorage = sharedDataStorage;
        }

        public void UpdateFakeReels()
        {
            // First throws InvalidOperationException if no switcher has the selected GameMode, so
            // the switcher list needs an entry for both the base mode and the re-spin mode.
            var engineIndexes = _sharedDataStorage.ContainsTag("RespinModeFakeReels") ?
                _mainConfig.SwitcherConfig.SlotSwitchers.First(x => x.GameMode == _mainConfig.SwitcherConfig.ReSpinMode).EngineIndexes : 
                _mainConfig.SwitcherConfig.SlotSwitchers.First(x => x.GameMode == _mainConfig.SwitcherConfig.BaseGameMode).EngineIndexes; 

            foreach (var engineIndex in engineIndexes)
            {
                // Engine indexes from the switcher are used directly as keys into the icon
                // enumerators, so each one must be present there.
                var iconEnumerator   = _iconEnumerators.IconEnumerators[engineIndex];
                var engineFakeReels  = _fakeReelsProvider.GetFakeReels(engineIndex, false);
				
                // In re-spin mode the provider hands out a fresh copy of the strip, so the mystery
                // ids replaced here stay in its config for the next update.
                if (_sharedDataStorage.ContainsTag("RespinModeFakeReels"))
                {
                    ReplaceMysteryIconWithCashIcon(engineFakeReels);
				}

                var viewFakeReels    = engineFakeReels.Transpose();
                
                iconEnumerator.SetSpinedReels(viewFakeReels);
            }
        }

        /// <summary>
        /// Edits the given lists in place, cell by cell, so the caller's strips change. Example:
        /// with M mapped to [A, B], the strip [M, C, M] may become [B, C, A], because each M is
        /// drawn independently while C stays as it is.
        /// </summary>
        private void ReplaceMysteryIconWithCashIcon(List<List<int>> fakeReels)
        {
            fakeReels.For((reels, reel, line) =>
            {
                var id = reels[reel][line];
                if(_mysteryIconMapping.TryGetValue(id, out var ids))
                {
                    reels[reel][line] = ids.RandomElement();
                }
            });
        }
        
    }
}
