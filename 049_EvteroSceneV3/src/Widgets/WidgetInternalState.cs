/*
 * Combinable bits for touch capture and acceptance; Normal means none set.
 */
using System;

namespace Evtero.Scene.V3.Widgets
{
    [Flags]
    public enum WidgetInternalState
    {
        Normal = 0x00,
        CaptureTouch = 0x01,
        AcceptTouch = 0x02
    }
}
