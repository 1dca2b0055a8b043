/*
 * Widget description for a progress bar: a sprite, a font, a format string and integer min, max
 * and current values.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class ProgressBarDescription : WidgetDescription
    {
        [JSONValue(Name = "sprite")]
        public string SpriteName;

        [JSONValue(Name = "font")]
        public string FontName;

        [JSONValue(Name = "format")]
        public string Format;

        [JSONValue(Name = "min")]
        public int Min;

        [JSONValue(Name = "max")]
        public int Max;

        [JSONValue(Name = "value")]
        public int Value;
    }
}
