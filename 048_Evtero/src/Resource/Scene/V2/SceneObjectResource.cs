/*
 * Scene object description whose string members are mapped from JSON. Effect, GpuStates, Children
 * and Properties are filled afterwards by JsonSceneProvider, and each array element is either a
 * string reference or a parsed resource.
 */
using System.Collections.Generic;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class SceneObjectResource
    {
        [JsonMember("type")] public string Type;
        [JsonMember("template")] public string Template;
        [JsonMember("animation")] public string Animation;
        [JsonMember("statemachine")] public string StateMachine;
        [JsonMember("producerId")] public string[] ProducerId;

        public object Effect;
        public object[] GpuStates;
        public object[] Children;

        public Dictionary<string, object> Properties {
            get;
            set;
        }
    }
}
