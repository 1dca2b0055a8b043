/*
 * Holds one particle keyframe, giving rotation, size, color and frame each a variance field;
 * sequential layout packed to 4 bytes fixes field order and offsets.
 */
namespace Evtero.Particles.Emotion
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct KeyFrame2
    {
        public ParticlesFlags UpdateFlags;
        
        public float StartTimePercent;
        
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
