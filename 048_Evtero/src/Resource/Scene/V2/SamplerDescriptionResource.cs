/*
 * Sampler settings for a "texParams" scene entry. The field initializers give linear minification
 * and magnification filtering and clamp addressing on both U and V as the defaults.
 */
using Evtero.Graphics.States;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class SamplerDescriptionResource
    {
        [JsonMember("minFilter")] public TextureFilter MinFilter = TextureFilter.Linear;
        [JsonMember("magFilter")] public TextureFilter MagFilter = TextureFilter.Linear;
        [JsonMember("modeU")] public TextureAddressMode AddressModeU = TextureAddressMode.Clamp;
        [JsonMember("modeV")] public TextureAddressMode AddressModeV = TextureAddressMode.Clamp;
    }
}
