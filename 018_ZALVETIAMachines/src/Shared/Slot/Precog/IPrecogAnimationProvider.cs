using System;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace ZALVETIA.Machines.Shared.Slot.Precog
{
    /// <summary>
    /// A machine's precog: the scene's node that foretells a spin's feature or big win, and its animation as the
    /// reels stop.
    /// </summary>
    public interface IPrecogAnimationProvider
    {
        /// <summary>The precog's node (its config's PrecogId in the slot's scene).</summary>
        Lazy<GameComponent> PrecogNode { get; }

        /// <summary>The precog's animation where the spin's response calls for it, else an empty one.</summary>
        AbstractIntervalAction GetAction();
    }
}
