/*
 * Root of sprite sheet JSON: a required "meta" with the texture name and a required "frames"
 * array.
 */
using Evtero.Json;

namespace Evtero.Resource.Sprite
{
    public class SpriteFramesDescription
    {
        [JsonMember("meta", IsRequired = true)]
        public MetaInfo MetaInfo;
        [JsonMember("frames", IsRequired = true)]
        public SpriteFrameDescription[] SpriteFrames;
    }
}
