using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Common.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>
    /// Each engine's spinning icons from its game config: the free spins' reels in free spins, else the regular
    /// spins' reels; copies, so that a caller may replace icons in them.
    /// </summary>
    public class Slot355MultiEngineFakeReelsProvider : IMultiEngineFakeReelsProvider, IFakeReelsProvider
    {
        public Slot355MultiEngineFakeReelsProvider(ISlotStateProvider slotStateProvider, IMultiGameConfig multiGameConfigs)
        {
            SlotStateProvider = slotStateProvider;
            MultiGameConfigs = multiGameConfigs;
        }

        protected ISlotStateProvider SlotStateProvider { get; }

        protected IMultiGameConfig MultiGameConfigs { get; }

        public List<List<int>> GetFakeReels()
        {
            return GetFakeReels(0);
        }

        public virtual List<List<int>> GetFakeReels(int index)
        {
            var config = MultiGameConfigs.GameConfigs[index];
            var spinConfig = SlotStateProvider.IsFreespins ? config.FreeSpinConfig : config.RegularSpinConfig;
            return spinConfig.SpinedReels.Select(l => l.ToList()).ToList();
        }
    }
}
