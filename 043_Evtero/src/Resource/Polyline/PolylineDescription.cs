/*
 * Describes polyline JSON: "lines" holds polylines, and each polyline is a "points" array of items
 * that pair an integer point with an RGBA color.
 */
using Evtero.Json;
using Evtero.Resource.CommonJson;

namespace Evtero.Resource.Polyline
{
    public class PolylineDataDescription
    {
        [JsonMember("points")]
        public PolylineItemDescription[] Points;
    }

    public class PolylineItemDescription
    {
        [JsonMember("point")]
        public PointDescription Point;
        [JsonMember("color")]
        public ColorDescription Color;

        /// <summary>
        /// Color starts as opaque white, 255 on every channel, until the deserializer assigns one.
        /// </summary>
        public PolylineItemDescription()
        {
            Color.R = 255;
            Color.G = 255;
            Color.B = 255;
            Color.A = 255;
        }
    }

    public class PolylineSheetDescription
    {
        [JsonMember("lines")]
        public PolylineDataDescription[] Lines;
    }
}
