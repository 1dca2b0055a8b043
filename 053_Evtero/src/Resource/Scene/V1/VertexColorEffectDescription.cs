/*
 * Holds the texture function under the key function, defaulting to VertexColorTimesTextureColor.
 * It has no Id, since it does not derive from SceneObjectDescription.
 */
using Evtero.Json.Legacy;
using Evtero.Graphics;

namespace Evtero.Resource.Scene.V1
{
    public class VertexColorEffectDescription
    {
        [JSONValue(Name = "function")]
        public TextureFunction TextureFunction;

        public VertexColorEffectDescription()
        {
            TextureFunction = TextureFunction.VertexColorTimesTextureColor;
        }
    }
}
