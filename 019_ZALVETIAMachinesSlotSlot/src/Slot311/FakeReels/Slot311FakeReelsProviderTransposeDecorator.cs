using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>
    /// A multi-engine slot's fake reels as a single engine's slot reads them: the first engine's rows turned into
    /// reels (a reading: the provider it decorates gives each engine's rows).
    /// </summary>
    public class Slot311FakeReelsProviderTransposeDecorator : IFakeReelsProvider
    {
        private readonly IMultiEngineFakeReelsProvider _provider;

        public Slot311FakeReelsProviderTransposeDecorator(IMultiEngineFakeReelsProvider provider)
        {
            _provider = provider;
        }

        public List<List<int>> GetFakeReels()
        {
            return _provider.GetFakeReels(0).Transpose();
        }
    }
}
