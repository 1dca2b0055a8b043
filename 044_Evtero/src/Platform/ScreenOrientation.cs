/*
 * A flag set of screen orientations. The sensor values and All are unions of single bits, so a
 * combination is tested with a bitwise AND.
 */
using System;

namespace Evtero.Platform
{
    [Flags]
    public enum ScreenOrientation
    {
        Unsupported = 0,
        PortraitUp = 1,
        PortraitDown = 2,
        PortraitSensor = PortraitUp | PortraitDown,
        LandscapeRight = 8,
        LandscapeLeft = 0x10,
        LandscapeSensor = LandscapeRight | LandscapeLeft,
        All = PortraitSensor | LandscapeSensor
    }
}
