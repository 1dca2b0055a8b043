/*
 * Runtime keyframe animation of T values, holding the transformation and interpolation types, loop
 * settings and frames, filled from InterpolationDescription<S> in TypesExtensions.
 */
namespace Evtero.Resource.Scene.V1
{
    public class Interpolation<T>
    {
        public TransformationType TransformationType { get; set; }
        public InterpolationType InterpolationType { get; set; }
        public uint Iterations { get; set; }
        public float LoopTime { get; set; }
        public Transformation<T>[] Frames { get; set; }
    }
}
