/*
 * Small JSON-mapped value types for size, point, rectangle and RGBA color, with each field bound
 * to a one-letter key.
 */
using Evtero.Json;

namespace Evtero.Resource.CommonJson
{
    public struct SizeDescription
    {
        [JsonMember("w")]
        public int Width;
        [JsonMember("h")]
        public int Height;
    }

    public struct PointDescription
    {
        [JsonMember("x")]
        public int X;
        [JsonMember("y")]
        public int Y;
    }

    /// <summary>
    /// Uses the same x, y, w and h keys as the point and size types, flattened into one object.
    /// </summary>
    public struct RectangleDescription
    {
        [JsonMember("x")]
        public int X;
        [JsonMember("y")]
        public int Y;
        [JsonMember("w")]
        public int Width;
        [JsonMember("h")]
        public int Height;
    }

    public struct ColorDescription
    {
        [JsonMember("r")]
        public byte R;
        [JsonMember("g")]
        public byte G;
        [JsonMember("b")]
        public byte B;
        [JsonMember("a")]
        public byte A;
    }
}
