/*
 * Action read from JSON that names a method with parameters and a doOnEnd flag defaulting to
 * false.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class MethodActionResource
    {
        [JsonMember("params")] public object[] Parameters;
        [JsonMember("method")] public string MethodName;
        [JsonMember("doOnEnd")] public bool DoMethodOnEnd = false;
    }
}
