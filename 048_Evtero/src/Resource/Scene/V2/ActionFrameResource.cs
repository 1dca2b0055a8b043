/*
 * Maps one JSON keyframe: a time, an untyped value, an interpolation method with optional previous
 * and next control points, and a time function with decimal parameters.
 */
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class ActionFrameResource
    {
        [JsonMember("time")]
        public float Time;

        [JsonMember("value")]
        public object Value;

        [JsonMember("interpolation")]
        public InterpolationMethod Method;

        [JsonMember("prevCP")]
        public object PreviousControlPoint;

        [JsonMember("nextCP")]
        public object NextControlPoint;

        [JsonMember("timeFunction")]
        public TimeFunctionType TimeFunction;

        [JsonMember("timeParameters")]
        public decimal[] TimeFunctionParameters;

        public ActionFrameResource()
        {
            // Preset so that a frame keeps Linear timing whenever nothing assigns TimeFunction
            // afterwards.
            TimeFunction = TimeFunctionType.Linear;
        }
    }
}
