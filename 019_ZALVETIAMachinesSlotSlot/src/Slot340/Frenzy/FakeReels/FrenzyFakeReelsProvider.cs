using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.Frenzy.FakeReels
{
    /// <summary>
    /// Slot340's fake reels before its mystery icons are replaced: each engine's game config's reels (the free spins'
    /// in free spins), as Slot355's multi-engine provider gives them.
    /// </summary>
    public class FrenzyFakeReelsProvider : Slot355MultiEngineFakeReelsProvider
    {
        public FrenzyFakeReelsProvider(ISlotStateProvider slotStateProvider, IMultiGameConfig multiGameConfigs)
            : base(slotStateProvider, multiGameConfigs)
        {
        }
    }
}
