using System;

namespace Evtero.Scene.V3
{
    [Flags]
    public enum BoundsCalculateOption
    {
        None = 0,
        /// <summary>
        /// Flag values combine bitwise; None requests no extra bounds behaviour.
        /// </summary>
        IncludeNonEmpty = 1,
        /// <summary>
        /// The name the lobby's offers use; the nodes here work their bounds out in their own units
        /// with it as with None.
        /// </summary>
        WorldScale = 2,
        /// <summary>
        /// The name the dragon run's progress bar uses, the bounds in the root's units; the nodes
        /// here work their bounds out in their own units with it as with None.
        /// </summary>
        ToRoot = 4
    }
}
