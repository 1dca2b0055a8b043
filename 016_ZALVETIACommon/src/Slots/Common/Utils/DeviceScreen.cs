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

        /// <summary>The rectangle of scene space the machines show (their scenes were drawn for 1024x768).</summary>
        public RectangleF SlotCoordinateSystem { get; set; } = new RectangleF(0, 0, 1024, 768);

        /// <summary>Whether the screen cuts the machines' scenes at their sides (their side buttons are then hidden); the host sets it.</summary>
        public bool NeedToCutBorders { get; set; }
    }
}
