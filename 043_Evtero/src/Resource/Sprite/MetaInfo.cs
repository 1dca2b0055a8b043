/*
 * Sprite sheet metadata; the required "image" key gives the texture name.
 */
using Evtero.Json;

namespace Evtero.Resource.Sprite
{
    public struct MetaInfo
    {
        [JsonMember("image", IsRequired = true)]
        public string TextureName;
    }
}
