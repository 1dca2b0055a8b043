/*
 * Combinable widget state bits; zero is Normal, and states such as Hover and Checked can be set
 * together.
 */
using System;

namespace Evtero.Scene.V3.Widgets
{
    [Flags]
    public enum WidgetState
    {
        Normal = 0x00,
        Disabled = 0x01,
        Hover = 0x02,
        Checked = 0x04,
        Focused = 0x08
    }
}
