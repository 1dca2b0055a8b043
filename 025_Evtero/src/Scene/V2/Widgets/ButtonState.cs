using System;

namespace Evtero.Scene.V2.Widgets
{
    /// <summary>
    /// State bits of a button: Checked while pressed or toggled on, Hover while a pointer is over
    /// it.
    /// </summary>
    [Flags]
    public enum ButtonState
    {
        Normal = 0,
        Checked = 1,
        Hover = 2
    }
}
