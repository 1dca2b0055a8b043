using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.SlotMode
{
    /// <summary>The engines of several game modes (a double grid's two sides...), looked up by the mode.</summary>
    public class DefaultModeEngineAggregationProvider
    {
        private readonly IList<ISlotModeEnginesProvider> _providers;

        public DefaultModeEngineAggregationProvider(params ISlotModeEnginesProvider[] providers)
        {
            _providers = providers.ToList();
        }

        /// <summary>The engines of the mode: those of the provider made for it.</summary>
        public IList<IReelEngine> ReelEngines(int slotMode)
        {
            return _providers.OfType<DefaultModeEnginesProvider>().First(p => p.SlotMode == slotMode).ReelEngines;
        }
    }
}
