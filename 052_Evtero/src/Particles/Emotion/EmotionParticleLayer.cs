/*
 * Bundles the resources and settings for one particle layer: emitter, key frames, sprite sheet,
 * color mask, turbulence map, flags, capacity and birth and death layer indices. It takes a
 * reference on the sprite, the mask and the turbulence image when it is built, and releases those
 * three when it is disposed, so they stay alive for as long as this holder does.
 */
using Evtero.Images;
using Evtero.Sprite;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class EmotionParticleLayer : DisposableResource
    {
        public readonly EmitterResource Emitter;
        public readonly KeyFrame2[] KeyFrames;
        public readonly SpriteFrameSheet Sprite;
        public readonly Image ColorMaskImage;
        public readonly Image TurbulenceMap;
        public readonly ParticlesFlags ParticlesFlags;
        public readonly uint Capacity;
        public readonly int BirthLayerIndex;
        public readonly int DeathLayerIndex;
        public EmotionParticleLayer(EmitterResource emitter, KeyFrame2[] keyFrames, SpriteFrameSheet sprite, Image colorMaskImage, Image turbulenceMap, ParticlesFlags particlesFlags, uint capacity, int birthIndex, int deathIndex)
        {
            Emitter = emitter;
            KeyFrames = keyFrames;
            Sprite = sprite;
            ColorMaskImage = colorMaskImage;
            TurbulenceMap = turbulenceMap;
            ParticlesFlags = particlesFlags;
            Capacity = capacity;
            BirthLayerIndex = birthIndex;
            DeathLayerIndex = deathIndex;
            // All three must be non-null here. The emitter and the key frames are stored without
            // any reference counting.
            Sprite.AddReference();
            ColorMaskImage.AddReference();
            TurbulenceMap.AddReference();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Sprite.Release();
                ColorMaskImage.Release();
                TurbulenceMap.Release();
            }
            base.Dispose(disposing);
        }
    }
}
