using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.FakeReels
{
    /// <summary>
    /// The fake reels of a slot of several reel engines: each engine's icon enumerator spins the fake reels the
    /// machine's provider gives (as they come: a provider that must turn them does so itself), as the machines' own
    /// multi-engine controllers set theirs engine by engine.
    /// </summary>
    public class MultiEngineFakeReelsController : IFakeReelsController
    {
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly IFakeReelsProvider _fakeReelsProvider;

        public MultiEngineFakeReelsController(IMultiEngineIconEnumerators iconEnumerators, IFakeReelsProvider fakeReelsProvider)
        {
            _iconEnumerators = iconEnumerators;
            _fakeReelsProvider = fakeReelsProvider;
        }

        public void UpdateFakeReels()
        {
            var fakeReels = _fakeReelsProvider.GetFakeReels();
            foreach (var iconEnumerator in _iconEnumerators.IconEnumerators)
            {
                iconEnumerator.SetSpinedReels(fakeReels);
            }
        }
    }
}
