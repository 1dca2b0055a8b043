/*
 * Transition records whose id and target state id come from JSON. JsonStateMachineProvider sets
 * Action from "animation" or the legacy keys. ActionParams is not a JSON member; ActionTransition
 * sets it from "params" and makes it an empty array when that key is absent.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class AbstractTransitionResource
    {
        [JsonMember("id")]
        public string Id;

        [JsonMember("target")]
        public string TargetStateId;

        public object Action;
    }

    public class IdEventTransitionResource : AbstractTransitionResource
    {
        [JsonMember("eventId")]
        public string EventId;
    }

    public class ActionTransitionResource : AbstractTransitionResource
    {
        [JsonMember("object")]
        public string ObjectId;

        [JsonMember("state")]
        public string StateId;

        [JsonMember("action")]
        public string ActionName;

        public object[] ActionParams;

        [JsonMember("genEvent")]
        public bool GenerateEvent = true;
    }
}
