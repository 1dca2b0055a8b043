/*
 * Maps a JSON action whose only data is its duration.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class EmptyActionResource
    {
        [JsonMember("duration")]
        public float Duration;
    }
}
