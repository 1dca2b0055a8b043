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
        IncludeNonEmpty = 1
    }
}
