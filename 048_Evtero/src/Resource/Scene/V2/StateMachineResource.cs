/*
 * Root state of a state machine, with repost targets and a repostToChild flag read from JSON.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class StateMachineResource : StateResource
    {
        [JsonMember("repostTargets")] public string[] RepostTargets;
        [JsonMember("repostToChild")] public bool RepostToChild = false;
    }
}
