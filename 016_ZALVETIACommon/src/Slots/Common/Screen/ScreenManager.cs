using Evtero;

namespace Slots.Common.Screen
{
    /// <summary>
    /// The screen's coordinate system: the rectangle of scene space that the screen shows.
    /// </summary>
    public interface IScreenManager
    {
        Rectangle CoordinateSystem { get; }
    }

    /// <summary>
    /// Keeps the screen's coordinate system; the host sets it as the display mode changes.
    /// </summary>
    public class ScreenManager : IScreenManager
    {
        public Rectangle CoordinateSystem { get; set; }

        /// <summary>The scene space the screen shows (its coordinate system), as the machines' popups centre in it.</summary>
        public Rectangle Projection => CoordinateSystem;

        /// <summary>The orientation the shown game asks for (Default: the lobby's own).</summary>
        public GameOrientation Orientation { get; set; }
    }
}
