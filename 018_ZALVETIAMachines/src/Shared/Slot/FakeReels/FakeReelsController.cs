using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.FakeReels
{
    /// <summary>
    /// The fake reels of a slot of one reel engine: its icon enumerator spins the fake reels the machine's provider
    /// gives (the single engine's form of MultiEngineFakeReelsController).
    /// </summary>
    public class FakeReelsController : IFakeReelsController
    {
        private readonly IReelEngine _reelEngine;
        private readonly IFakeReelsProvider _fakeReelsProvider;

        public FakeReelsController(IReelEngine reelEngine, IFakeReelsProvider fakeReelsProvider)
        {
            _reelEngine = reelEngine;
            _fakeReelsProvider = fakeReelsProvider;
        }

        public void UpdateFakeReels()
        {
            _reelEngine.IconEnumerator.SetSpinedReels(_fakeReelsProvider.GetFakeReels());
        }
    }
}
