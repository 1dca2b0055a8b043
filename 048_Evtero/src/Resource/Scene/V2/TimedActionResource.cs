/*
 * Duration comes from JSON, and JsonActionsProvider.Timed fills Action afterwards.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class TimedActionResource
    {
        [JsonMember("duration")] public float Duration = 0;
        public object Action;
    }
}
