/*
 * Bit flags, so states combine: Enabled | On is 3, and None is 0.
 */
using System;

namespace Evtero.Scene.V1.Widgets.Styles
{
    [Flags]
    public enum StyleState
    {
        None = 0,
        Enabled = 1,
        On = 2,
    }
}
