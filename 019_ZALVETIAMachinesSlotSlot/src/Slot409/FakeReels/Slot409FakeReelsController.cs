/*
 * Pushes the result of the provider's parameterless GetFakeReels into only the first of the
 * multi-engine icon enumerators, leaving any others untouched.
 */
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels
{
    public class Slot409FakeReelsController : IFakeReelsController
    {
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly IFakeReelsProvider _fakeReelsProvider;

        public Slot409FakeReelsController(IFakeReelsProvider fakeReelsProvider,
            IMultiEngineIconEnumerators iconEnumerators)
        {
            _fakeReelsProvider = fakeReelsProvider;
            _iconEnumerators = iconEnumerators;
        }

        public void UpdateFakeReels()
        {
            // First throws InvalidOperationException when the enumerator collection is empty.
            _iconEnumerators.IconEnumerators.First().SetSpinedReels(_fakeReelsProvider.GetFakeReels());
        }
    }
}
