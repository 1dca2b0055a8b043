/*
 * Maps a JSON blend state with separate color and alpha settings and a channel write mask;
 * ResourceConverter turns it into a BlendDescription and copies the color settings into alpha when
 * separateAlpha is false.
 */
using Evtero.Graphics.States;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class BlendDescriptionResource
    {
        [JsonMember("enabled")]
        public bool Enable;

        [JsonMember("separateAlpha")]
        public bool SeparateAlpha;

        [JsonMember("function")]
        public BlendFunction BlendFunction;

        [JsonMember("functionAlpha")]
        public BlendFunction BlendAlphaFunction;

        [JsonMember("sourceFactor")]
        public BlendFactor SourceBlendFactor;

        [JsonMember("sourceAlphaFactor")]
        public BlendFactor SourceAlphaBlendFactor;

        [JsonMember("destinationFactor")]
        public BlendFactor DestinationBlendFactor;

        [JsonMember("destinationAlphaFactor")]
        public BlendFactor DestinationAlphaBlendFactor;

        [JsonMember("colorWriteMask")]
        public ColorWriteMask ColorWriteMask;

        /// <summary>
        /// The defaults enable blending that adds source times One to destination times Zero, so
        /// the output equals the source color, with all channels written.
        /// </summary>
        public BlendDescriptionResource()
        {
            Enable = true;
            SeparateAlpha = false;
            BlendFunction = BlendFunction.Add;
            BlendAlphaFunction = BlendFunction.Add;
            SourceBlendFactor = BlendFactor.One;
            SourceAlphaBlendFactor = BlendFactor.One;
            DestinationBlendFactor = BlendFactor.Zero;
            DestinationAlphaBlendFactor = BlendFactor.Zero;
            ColorWriteMask = ColorWriteMask.All;
        }
    }
}
