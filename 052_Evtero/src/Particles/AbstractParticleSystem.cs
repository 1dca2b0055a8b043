/*
 * Holds the emitter settings and the particle storage that a concrete particle system reads while
 * simulating. Particles live in a fixed-size array whose first ParticlesCount entries are live.
 * Setting MaxParticlesCount discards every particle, allocates a new array and calls the derived
 * Begin to reset its state. Most settings come as a base value plus a variance that a subclass
 * spreads randomly around the base. The constructor sets the capacity first, so Begin runs inside
 * the base constructor, before any derived constructor body and while every setting still holds
 * its default.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Particles
{
    public abstract class AbstractParticleSystem : IParticleSystem
    {
        protected Particle[] ParticlesArray;
        protected int ParticlesCount;

        public Vector2D WorldEmitterPosition;
        public Matrix2D WorldEmitterTransform;

        /// <summary>
        /// Capacity of the array. Assigning it replaces the array, so all live particles are lost
        /// and emission timing restarts through Begin.
        /// </summary>
        public int MaxParticlesCount
        {
            get => ParticlesArray.Length;
            set
            {
                ParticlesCount = 0;
                ParticlesArray = new Particle[value];
                Begin();
            }
        }
        public float Duration;

        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public float Angle;
        public float AngleVariance;
        public float LifeTime;
        public float LifeTimeVariance;
        public float EmissionRate;
        public Vector2D Gravity;

        public float StartRotate;
        public float StartRotateVariance;
        public float EndRotate;
        public float EndRotateVariance;
        public float Speed;
        public float SpeedVariance;
        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;
        public float StartSize;
        public float StartSizeVariance;
        public float EndSize;
        public float EndSizeVariance;
        public ColorF StartColor;
        public ColorF StartColorVariance;
        public ColorF EndColor;
        public ColorF EndColorVariance;
        public float StartFrame;
        public float StartFrameVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;

        public int ParticleCount => ParticlesCount;

        public Particle[] Particles => ParticlesArray;

        protected AbstractParticleSystem(int particlesCount)
        {
            // -1 marks an unlimited duration, and ParticleSystem.Step compares against exactly
            // this value to keep emitting.
            Duration = -1.0f;
            MaxParticlesCount = particlesCount;
            WorldEmitterPosition = Vector2D.Zero;
            WorldEmitterTransform = Matrix2D.Identity;
        }

        public abstract void Begin();

        public abstract void Step(float frameTime);
    }
}
