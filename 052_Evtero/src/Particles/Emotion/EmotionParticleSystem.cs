/*
 * Drives a tree of particle layers from a single root, where each layer may have a birth layer and
 * a death layer. Both update and render visit a layer first, then its birth layer, then its death
 * layer, recursively. Begin resets the whole tree and fills the root's emitter slots. Update moves
 * every root emitter to the given position and runs each layer's updater with one shared seeded
 * random generator. Render draws each layer through its own renderer.
 */
using Evtero.Graphics.Batching;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class EmotionParticleSystem
    {
        private readonly XorshiftRandom _random;
        public Layer RootLayer;
        public EmotionParticleSystem(int seed)
        {
            _random = new XorshiftRandom(seed);
            // A root built this way has no emitter slots, so Begin adds no emitters until
            // SetEmittersCapacity has been called on it.
            RootLayer = new Layer(new UniversalLayerUpdater(ParticlesFlags.Default), new UniversalLayerRenderer(ParticlesFlags.Default), 0);
        }
        public int Seed
        {
            get => _random.Seed;
            set => _random.Seed = value;
        }
        public void Begin()
        {
            // Reset must come first because AddEmitter appends at EmittersCount; with a leftover
            // count, the loop would index past the end of the array.
            Reset(RootLayer);

            for (int i = 0; i < RootLayer.EmitterContexts.Length; i++)
            {
                ref var emitterContext = ref RootLayer.AddEmitter();
                emitterContext.Position = Vector2D.Zero;
                emitterContext.PrevPosition = Vector2D.Zero;
                emitterContext.Direction = Vector2D.Zero;
                emitterContext.Color = ColorF.Transparent;
                emitterContext.Size = Vector2D.Zero;
                emitterContext.ElapsedTime = 0.0f;
                emitterContext.EmitParticleCount = RootLayer.EmitterEnvironment.InitialParticleCount;
                emitterContext.EmitCount = 0.0f;
                // A negative duration, such as the Layer default of -1, gives a lifetime of
                // float.MaxValue, so the emitter never expires.
                emitterContext.LifeTime =
                    RootLayer.EmitterEnvironment.Duration < 0 ? float.MaxValue : RootLayer.EmitterEnvironment.Duration;
            }
        }
        public void Clear()
        {
            // Discards the whole layer tree, including the birth and death layers. The random
            // generator and its seed are kept.
            RootLayer = new Layer(new UniversalLayerUpdater(ParticlesFlags.Default), new UniversalLayerRenderer(ParticlesFlags.Default), 0);
        }
        private static void Reset(Layer layer)
        {
            if (layer != null)
            {
                layer.Reset();
                Reset(layer.BirthLayer);
                Reset(layer.DeathLayer);
            }
        }
        public void Update(ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, float frameTime)
        {
            Vector2D scale = default;
            for (int i = 0; i < RootLayer.EmittersCount; i++)
            {
                ref var emitterContext = ref RootLayer.EmitterContexts[i];
                // On an emitter's first frame (ElapsedTime zero), the previous position is set to
                // the new one. The emitter then shows no movement, instead of a jump from whatever
                // position it had stored.
                emitterContext.PrevPosition = RootLayer.EmitterContexts[i].ElapsedTime == 0.0f ? position : RootLayer.EmitterContexts[i].Position;
                RootLayer.EmitterContexts[i].Position = position;
            }
            Matrix2D.ExtractScale(in transform, out scale);
            UpdateLayer(RootLayer, _random, in origin, in transform, in scale, frameTime);
        }
        private static void UpdateLayer(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            layer.Updater.Update(layer, random, in origin, in transform, in scale, frameTime);
            if (layer.BirthLayer != null)
            {
                // Child layers receive a zero origin; only the root uses the caller's origin.
                UpdateLayer(layer.BirthLayer, random, in Vector2D.Zero, in transform, in scale, frameTime);
            }
            if (layer.DeathLayer != null)
            {
                UpdateLayer(layer.DeathLayer, random, in Vector2D.Zero, in transform, in scale, frameTime);
                // The death layer's emitter count is cleared after its update, so each emitter
                // placed there is processed in one update only. Birth layer emitters persist.
                layer.DeathLayer.EmittersCount = 0;
            }
        }
        public void Render(ref Vector2D position, ref Matrix2D transform, ref Color color, BatchStateManager batcher)
        {
            Vector2D scale = default;
            Matrix2D.ExtractScale(in transform, out scale);
            RenderLayer(RootLayer, in position, in scale, in color, batcher);
        }
        private static void RenderLayer(Layer layer, in Vector2D position, in Vector2D scale, in Color color, BatchStateManager batcher)
        {
            layer.Renderer.Render(layer, in position, in scale, in color, batcher);
            if (layer.BirthLayer != null)
            {
                RenderLayer(layer.BirthLayer, in position, in scale, in color, batcher);
            }
            if (layer.DeathLayer != null)
            {
                RenderLayer(layer.DeathLayer, in position, in scale, in color, batcher);
            }
        }
    }
}
