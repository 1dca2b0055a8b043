/*
 * Iterations comes from JSON, and JsonActionsProvider.Repeat fills Action afterwards.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class RepeatActionResource
    {
        [JsonMember("iterations")] public int Iterations = 0;
        public object Action;
    }
}
