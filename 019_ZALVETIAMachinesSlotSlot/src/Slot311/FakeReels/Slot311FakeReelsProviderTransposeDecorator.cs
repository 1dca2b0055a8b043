using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>
    /// A multi-engine slot's fake reels as a single engine's slot reads them: the first engine's rows turned into
    /// reels (a reading: the provider it decorates gives each engine's rows); a single engine's provider (421's, 384's)
    /// has its rows turned so too.
    /// </summary>
    public class Slot311FakeReelsProviderTransposeDecorator : IFakeReelsProvider
    {
        private readonly System.Func<List<List<int>>> _rows;

        public Slot311FakeReelsProviderTransposeDecorator(IMultiEngineFakeReelsProvider provider)
        {
            _rows = () => provider.GetFakeReels(0);
        }

        public Slot311FakeReelsProviderTransposeDecorator(IFakeReelsProvider provider)
        {
            _rows = provider.GetFakeReels;
        }

        public List<List<int>> GetFakeReels()
        {
            return _rows().Transpose();
        }
    }
}
