using System.Collections.Generic;

namespace Slots.Common.FastSpin.Configuration
{
    /// <summary>The fast spins' configuration of each slot, by the slot's id.</summary>
    public interface IFastSpinConfigurationProvider
    {
        void SetConfiguration(IDictionary<int, FastSpinConfiguration> configuration);

        FastSpinConfiguration GetFastSpinConfig(int slotId);
    }
}
