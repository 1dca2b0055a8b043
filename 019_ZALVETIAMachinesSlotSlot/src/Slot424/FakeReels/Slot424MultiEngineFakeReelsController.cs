/*
 * Refreshes the spinning symbols of each dynamic reel engine. For every index from 0 up to the
 * size of the config map, it fetches that engine's fake reels from the provider and swaps in
 * mystery icons through a base-class method. It then transposes the reels and hands them to the
 * icon enumerator of the same index. The two public methods differ only in which replacement
 * method they call. Indices beyond the map, which the provider remaps for respins, are not
 * refreshed here.
 */
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels
{
    public class Slot424MultiEngineFakeReelsController : Slot355MultiEngineFakeReelsController
    {
        private readonly IMultiEngineFakeReelsProvider _fakeReelProvider;
        private readonly IMultiEngineIconEnumerators _enumerators;
        private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;

        public Slot424MultiEngineFakeReelsController(IMultiEngineIconEnumerators iconEnumerators, IMultiEngineFakeReelsProvider fakeReelsProvider, ISlot355MultiEngineMysteryIconProvider mysteryIconProvider, DynamicReelEnginesConfig dynamicReelEnginesConfig) : base(iconEnumerators, fakeReelsProvider, mysteryIconProvider)
        {
            _enumerators = iconEnumerators;
            _fakeReelProvider = fakeReelsProvider;
            _dynamicReelEnginesConfig = dynamicReelEnginesConfig;
        }

        public override void UpdateFakeReels()
        {
            for (var i = 0; i < _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count; i++)
            {
                // IconEnumerators needs at least as many entries as the config map, or this
                // indexer throws.
                var enumerator = _enumerators.IconEnumerators[i];
                var fakeReels = _fakeReelProvider.GetFakeReels(i);

                ReplaceMysteryIcon(fakeReels);

                // Transpose swaps the outer and inner lists before the reels are handed to the
                // enumerator.
                var reels = fakeReels.Transpose();

                enumerator.SetSpinedReels(reels);
            }
        }

        /// <summary>
        /// Slot424MysteryIconUpdateBeforeSpinComponent calls this each time the game enters Idle,
        /// BeginFreeSpins or MakeRequest.
        /// </summary>
        public override void UpdateFakeReelsBeforeSpin()
        {
            for (var i = 0; i < _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count; i++)
            {
                var enumerator = _enumerators.IconEnumerators[i];
                var fakeReels = _fakeReelProvider.GetFakeReels(i);
                
                ReplaceMysteryIconBeforeSpin(fakeReels);
                
                var reels = fakeReels.Transpose();

                enumerator.SetSpinedReels(reels);
            }
        }
    }
}
