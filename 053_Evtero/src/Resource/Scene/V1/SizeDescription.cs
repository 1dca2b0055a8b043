/*
 * Integer width and height read from the keys w and h, zero by default.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class SizeDescription
    {
        [JSONValue(Name = "w")]
        public int Width;

        [JSONValue(Name = "h")]
        public int Height;
    }
}
