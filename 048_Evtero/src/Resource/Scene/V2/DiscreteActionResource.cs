/*
 * Maps a JSON action that applies one untyped value to a named property, with an operation and a
 * duration.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class DiscreteActionResource
    {
        [JsonMember("value")]
        public object Value;

        [JsonMember("duration")]
        public float Duration;

        [JsonMember("operation")]
        public Operation Operation;

        [JsonMember("property")]
        public string PropertyName;
    }
}
