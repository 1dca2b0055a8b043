using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration
{
    /// <summary>
    /// Slot280's reel engines by the mode that plays them, in their order (a mode without engines has none).
    /// </summary>
    public class Slot280SlotConfigurator
    {
        private readonly IReadOnlyDictionary<Slot280GameMode, IReadOnlyList<ReelEngine>> _enginesByMode;

        public Slot280SlotConfigurator(IReadOnlyDictionary<Slot280GameMode, IReadOnlyList<ReelEngine>> enginesByMode)
        {
            _enginesByMode = enginesByMode;
        }

        public IReadOnlyList<ReelEngine> GetEnginesByMode(Slot280GameMode mode)
        {
            return _enginesByMode.TryGetValue(mode, out var engines) ? engines : new List<ReelEngine>();
        }
    }
}
