/*
 * An RGBA colour stored as four bytes, tagged with the JSON names r, g, b and a.
 */
namespace Evtero.Resource.Scene.V1
{
    public class ColorDescription
    {
        [Evtero.Json.Legacy.JSONValue(Name = "r")]
        public byte R;
        [Evtero.Json.Legacy.JSONValue(Name = "g")]
        public byte G;
        [Evtero.Json.Legacy.JSONValue(Name = "b")]
        public byte B;
        [Evtero.Json.Legacy.JSONValue(Name = "a")]
        public byte A;

        /// <summary>
        /// Defaults to opaque white with 255 in every channel, so a colour left untouched stays
        /// fully visible.
        /// </summary>
        public ColorDescription()
        {
            R = 255;
            G = 255;
            B = 255;
            A = 255;
        }

        public ColorDescription(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}
