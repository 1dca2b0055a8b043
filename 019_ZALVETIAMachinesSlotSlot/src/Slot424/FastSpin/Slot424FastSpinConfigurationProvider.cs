/*
 * Holds a map of fast-spin settings keyed by slot id, replaced wholesale through SetConfiguration,
 * and answers lookups from that map.
 */
using System.Collections.Generic;
using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FastSpin
{
    public class Slot424FastSpinConfigurationProvider : IFastSpinConfigurationProvider
    {
        private IDictionary<int, FastSpinConfiguration> _configuration = new Dictionary<int, FastSpinConfiguration>();

        public void SetConfiguration(IDictionary<int, FastSpinConfiguration> configuration)
        {
            _configuration = configuration;
        }

        public FastSpinConfiguration GetFastSpinConfig(int slotId)
        {
            var hasValue = _configuration.TryGetValue(slotId, out var value);
            // An unknown slot id gets a new default object on every call: speed multiplier 4,
            // win-box duration 250 and idle-animation interval 3000.
            return hasValue
                ? value
                : new FastSpinConfiguration { SpinSpeedMultiplier = 4, WinBoxDisplayDuration = 250, IdleAnimationInterval = 3000 };
        }
    }
}
