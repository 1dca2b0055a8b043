/*
 * Maps the JSON key "parallel" to a rectangle, which defaults to Rectangle.Empty.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class ProjectionDescriptionResource
    {
        [JsonMember("parallel")] public Rectangle ParallelProjection = Rectangle.Empty;
    }
}
