/*
 * Integer rectangle read from the keys x, y, w and h, all zero by default.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class RectangleDescription
    {
        [JSONValue(Name = "x")]
        public int X;

        [JSONValue(Name = "y")]
        public int Y;

        [JSONValue(Name = "w")]
        public int Width;

        [JSONValue(Name = "h")]
        public int Height;
    }
}
