using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// Builds a win line animation of a kind through the machine's win line providers (each provider names the
    /// kind it builds; a kind none names is the machine's own, its first provider's: 451 asks for kinds its
    /// providers do not name).
    /// </summary>
    public class WinLineActionFactory
    {
        private readonly IEnumerable<ISlotActionProvider<WinLineActionType>> _providers;

        public WinLineActionFactory(IEnumerable<ISlotActionProvider<WinLineActionType>> providers)
        {
            _providers = providers;
        }

        public AbstractIntervalAction Create(WinLineActionType type = WinLineActionType.Default)
        {
            var provider = _providers.FirstOrDefault(p => p.ActionType.Equals(type))
                // A kind no provider names (the default one among them): the machine's own win line animation.
                ?? _providers.FirstOrDefault()
                ?? throw new InvalidOperationException($"The machine registers no {type} win line animation");
            return provider.GetAction();
        }
    }
}
