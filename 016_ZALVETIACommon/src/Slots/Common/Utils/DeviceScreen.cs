using Evtero;

namespace Slots.Common.Utils
{
    /// <summary>
    /// The device's screen as the lobby lays out on it: the rectangle of scene space that the
    /// lobby shows. The host sets it as the display mode changes.
    /// </summary>
    public class DeviceScreen
    {
        public RectangleF LobbyCoordinateSystem { get; set; }
    }
}
