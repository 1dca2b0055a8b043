/*
 * Maps a JSON action that changes a named property across an array of keyframes, using an
 * operation.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class InterpolateActionResource
    {
        [JsonMember("frames")]
        public ActionFrameResource[] Frames;

        [JsonMember("property")]
        public string PropertyName;

        [JsonMember("operation")]
        public Operation Operation;
    }
}
