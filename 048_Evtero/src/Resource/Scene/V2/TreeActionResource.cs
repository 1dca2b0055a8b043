/*
 * Names an action and its target object id; legacy otherAnimations entries are also converted into
 * this type.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class TreeActionResource
    {
        [JsonMember("name")] public string ActionName;
        [JsonMember("target")] public string TargetId;
    }
}
