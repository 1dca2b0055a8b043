/*
 * Runtime blend state for a scene object, with an enable flag, a blend function and source and
 * destination colour factors.
 */
using Evtero.Graphics.States;

namespace Evtero.Resource.Scene.V1
{
    public class BlendEffect : SceneObjectResource
    {
        public bool Enable { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public BlendFactor SourceColorBlendFactor { get; set; }
        public BlendFactor DestinationColorBlendFactor { get; set; }
    }
}
