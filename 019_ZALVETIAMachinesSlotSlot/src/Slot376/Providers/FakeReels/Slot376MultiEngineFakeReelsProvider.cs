using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers.FakeReels
{
    /// <summary>
    /// Slot376's fake reels, engine by engine: each engine's game config's reels (the free spins' in free spins), as
    /// Slot355's multi-engine provider gives them. Only the multi-engine form is offered, so that its module's
    /// transposing decorator takes each engine's rows.
    /// </summary>
    public class Slot376MultiEngineFakeReelsProvider : IMultiEngineFakeReelsProvider
    {
        private readonly Slot355MultiEngineFakeReelsProvider _provider;

        public Slot376MultiEngineFakeReelsProvider(ISlotStateProvider slotStateProvider, IMultiGameConfig multiGameConfigs)
        {
            _provider = new Slot355MultiEngineFakeReelsProvider(slotStateProvider, multiGameConfigs);
        }

        public List<List<int>> GetFakeReels(int index)
        {
            return _provider.GetFakeReels(index);
        }
    }
}
