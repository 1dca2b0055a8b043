/*
 * One keyframe: its time, its value and the control points before and after it.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class TransformationDescription<T>
    {
        [JSONValue(Name = "time")]
        public float Time;

        /// <summary>
        /// This attribute gives no Name, unlike the other members here.
        /// </summary>
        [JSONValue]
        public T value;

        [JSONValue(Name = "previousControlPoint")]
        public T PreviousControlPoint;

        [JSONValue(Name = "nextControlPoint")]
        public T NextControlPoint;
    }
}
