/*
 * Parsed keyframe animation of T values, which TypesExtensions converts into Interpolation<T>.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class InterpolationDescription<T>
    {
        [JSONValue(Name = "transformation")]
        public TransformationType TransformationType;

        [JSONValue(Name = "interpolation")]
        public InterpolationType InterpolationType;

        /// <summary>
        /// The conversion reads Frames.Length without a check, so this array must be present.
        /// </summary>
        [JSONValue(Name = "frames", IsRequired = true)]
        public TransformationDescription<T>[] Frames;

        [JSONValue(Name = "iterations")]
        public uint Iterations;

        [JSONValue(Name = "loopTime")]
        public float LoopTime;

        /// <summary>
        /// Defaults to absolute transformations played once; LoopTime stays 0.
        /// </summary>
        public InterpolationDescription()
        {
            TransformationType = TransformationType.Absolute;
            Iterations = 1;
        }
    }
}
