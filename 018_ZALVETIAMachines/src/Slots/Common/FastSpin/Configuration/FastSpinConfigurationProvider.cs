using System.Collections.Generic;

namespace Slots.Common.FastSpin.Configuration
{
    /// <summary>The fast spins' configuration of each slot as it was set (none for a slot that has no entry).</summary>
    public class FastSpinConfigurationProvider : IFastSpinConfigurationProvider
    {
        private IDictionary<int, FastSpinConfiguration> _configuration = new Dictionary<int, FastSpinConfiguration>();

        public void SetConfiguration(IDictionary<int, FastSpinConfiguration> configuration)
        {
            _configuration = configuration;
        }

        public FastSpinConfiguration GetFastSpinConfig(int slotId)
        {
            return _configuration.TryGetValue(slotId, out var configuration) ? configuration : null;
        }
    }
}
