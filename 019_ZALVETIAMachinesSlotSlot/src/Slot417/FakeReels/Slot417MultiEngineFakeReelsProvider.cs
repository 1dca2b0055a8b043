/*
 * Chooses where fake reel grids come from: normally the Slot355 base provider, but while the
 * shared data storage holds the "RespinFakeReels" tag, the spun reels from the respin
 * configuration of the game at the given index.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels
{
    public class Slot417MultiEngineFakeReelsProvider : Slot355MultiEngineFakeReelsProvider
    {
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot417MultiEngineFakeReelsProvider(ISlotStateProvider slotStateProvider,
            IMultiGameConfig multiGameConfigs, ISlotSharedDataStorage sharedDataStorage)
            : base(slotStateProvider, multiGameConfigs)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        /// <summary>
        /// This is the same tag the fake reels controller checks, so the respin grid and the respin
        /// mystery pool are switched on together.
        /// </summary>
        public override List<List<int>> GetFakeReels(int index)
        {
            if (!_sharedDataStorage.ContainsTag("RespinFakeReels"))
            {
                return base.GetFakeReels(index);
            }

            return GetFakeReelsReSpins(index);
        }

        private List<List<int>> GetFakeReelsReSpins(int index)
        {
            // Every inner sequence is copied with ToList, so callers that rewrite ids in place
            // change these copies and not the configuration's reels.
            return MultiGameConfigs.GameConfigs[index].ReSpinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }
    }
}
