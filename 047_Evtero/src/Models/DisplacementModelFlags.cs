/*
 * Combinable bit flags; Enable and Dirty use separate bits, so both can be set together.
 */
namespace Evtero.Models
{
    using System;

    [Flags]
    public enum DisplacementModelFlags
    {
        None = 0,
        Enable = 1,
        Dirty = 2
    }
}
