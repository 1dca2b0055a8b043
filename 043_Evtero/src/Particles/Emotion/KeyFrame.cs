namespace Evtero.Particles.Emotion
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A particle keyframe of the older package records (the legacy emitters' start and end
    /// values): which properties it sets, the particle's lifetime, and the values with their
    /// variances. Read in place from a package, so the layout is fixed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct KeyFrame
    {
        public ParticlesFlags UpdateFlags;

        public float LifeTime;

        public float LifeTimeVariance;

        public float Rotate;

        public float RotateVariance;

        public Vector2D Size;

        public Vector2D SizeVariance;

        public ColorF Color;

        public ColorF ColorVariance;

        public float Frame;

        public float FrameVariance;
    }
}
