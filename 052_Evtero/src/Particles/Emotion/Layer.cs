/*
 * Holds the state of one particle layer: a raw particle buffer, emitter settings, key frames and
 * an array of emitter contexts used as a compact list, plus optional birth and death child layers.
 * Emitters are added at the end of the list and removed by moving the last one into the gap.
 */
using Evtero.Sprite;

namespace Evtero.Particles.Emotion
{
    public class Layer
    {
        private Layer _birthLayer;
        private Layer _deathLayer;

        public readonly byte[] ParticlesData;
        public readonly uint Capacity;

        public readonly LayerUpdater Updater;
        public readonly LayerRenderer Renderer;

        public EmitterAbstractFunction EmitterFunction;
        public EmitterFunctionParameters EmitterFunctionParameters;
        public Emitter Emitter;
        public EmitterEnvironment EmitterEnvironment;
        public PhysicsEnvironment PhysicsEnvironment;

        public KeyFrame2[] KeyFrames;
        public EmitterContext[] EmitterContexts;
        public int EmittersCount;

        public int ParticlesCount;
        public float ElapsedTime;
        public SpriteFrameSheet SpriteFrameSheet;

        public Layer(LayerUpdater layerUpdater, LayerRenderer layerRenderer, uint capacity)
        {
            // The byte size is the updater's per-particle size times the capacity, so the updater
            // defines how the buffer is laid out.
            ParticlesData = new byte[layerUpdater.ParticleSize * capacity];
            EmitterFunction = new PointEmitter();
            EmitterEnvironment.Duration = -1.0f;
            EmitterEnvironment.EmitProbability = 1.0f;
            // Two key frames are created, but only the first one gets update flags.
            KeyFrames = new KeyFrame2[2];
            KeyFrames[0].UpdateFlags =
                ParticlesFlags.Direction |
                ParticlesFlags.Angle |
                ParticlesFlags.Speed |
                ParticlesFlags.Acceleration |
                ParticlesFlags.Gravity |
                ParticlesFlags.ColorR |
                ParticlesFlags.ColorG |
                ParticlesFlags.ColorB |
                ParticlesFlags.ColorA |
                ParticlesFlags.Rotate |
                ParticlesFlags.SizeX;
            EmitterContexts = new EmitterContext[0];
            Capacity = capacity;
            Updater = layerUpdater;
            Renderer = layerRenderer;
        }
        /// <summary>
        /// Replaces the array with zeroed contexts and leaves EmittersCount unchanged.
        /// </summary>
        public void SetEmittersCapacity(uint capacity)
        {
            EmitterContexts = new EmitterContext[capacity];
        }
        public void Reset()
        {
            EmittersCount = 0;
            ParticlesCount = 0;
            ElapsedTime = 0;
        }
        /// <summary>
        /// Throws IndexOutOfRangeException once EmittersCount reaches the array length.
        /// </summary>
        public ref EmitterContext AddEmitter() => ref EmitterContexts[EmittersCount++];
        public void RemoveEmitter(int emitterIndex)
        {
            // Removal swaps in the last emitter, so order is not kept. For example, removing index
            // 1 of 4 moves emitter 3 into slot 1 and leaves a count of 3.
            EmitterContexts[emitterIndex] = EmitterContexts[--EmittersCount];
        }
        public Layer BirthLayer
        {
            get => _birthLayer;
            set
            {
                _birthLayer = value;
                // The child gets one emitter slot per particle of this layer's capacity. A null
                // value throws here.
                _birthLayer.SetEmittersCapacity(Capacity);
            }
        }
        public Layer DeathLayer
        {
            get => _deathLayer;
            set
            {
                _deathLayer = value;
                _deathLayer.SetEmittersCapacity(Capacity);
            }
        }
    }
}
