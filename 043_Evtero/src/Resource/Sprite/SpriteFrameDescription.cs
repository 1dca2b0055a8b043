/*
 * JSON shape of one sprite frame: a required source rectangle, offset and source size, plus an
 * optional nine-patch rectangle.
 */
using Evtero.Json;
using Evtero.Resource.CommonJson;

namespace Evtero.Resource.Sprite
{
    public class SpriteFrameDescription
    {
        [JsonMember("frame", IsRequired = true)
        ] public RectangleDescription SourceRectangle;
        [JsonMember("spriteSourceSize", IsRequired = true)
        ] public PointDescription Offset;
        [JsonMember("sourceSize", IsRequired = true)]
        public SizeDescription Dimension;
        [JsonMember("ninePatch", IsRequired = false)]
        public RectangleDescription NinePatch;

        public SpriteFrameDescription()
        {
            // Nine-patch defaults to 0, 0 with width and height -1, which stays when "ninePatch"
            // is not assigned.
            NinePatch = new RectangleDescription() { X = 0, Y = 0, Width = -1, Height = -1 };
        }
    }
}
