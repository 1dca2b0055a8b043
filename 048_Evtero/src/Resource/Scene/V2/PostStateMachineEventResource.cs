/*
 * JSON-mapped action holding a target object id, an event id and a doOnEnd flag.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class PostStateMachineEventResource
    {
        [JsonMember("target")] public string TargetObjectId;
        [JsonMember("eventId")] public string EventId;
        [JsonMember("doOnEnd")] public bool DoOnEnd;
    }
}
