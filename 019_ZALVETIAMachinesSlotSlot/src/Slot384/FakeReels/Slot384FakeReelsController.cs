using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels
{
    /// <summary>
    /// Slot384's fake reels on each of its reel engines (the machine is built on several engines), as its provider
    /// gives them for the current mode.
    /// </summary>
    public class Slot384FakeReelsController : MultiEngineFakeReelsController, ISlot384FakeReelsController
    {
        public Slot384FakeReelsController(IMultiEngineIconEnumerators iconEnumerators, IFakeReelsProvider fakeReelsProvider)
            : base(iconEnumerators, fakeReelsProvider)
        {
        }
    }
}
