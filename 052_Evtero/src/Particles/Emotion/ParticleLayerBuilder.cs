/*
 * Turns an EmotionParticle resource into configured particle layers and returns the last one as
 * the entry point. Each layer config is handled in order. The factory picks an updater and
 * renderer from the particle flags, and birth and death links point back to layers built earlier
 * in the same pass. Every emitter, emission, physics and emitter-shape setting is then copied
 * across. Optional color mask and turbulence images are format-checked and stored as raw data with
 * their size, and only the final layer receives the emitter capacity.
 */
using System;

namespace Evtero.Particles.Emotion
{
    public static class ParticleLayerBuilder
    {
        public static Layer BuildLayers(EmotionParticle resource, uint emittersCount)
        {
            // A missing resource or one with no layer configs yields null rather than an
            // exception, so callers must check the result before use.
            if (resource == null || resource.Layers.Length == 0)
            {
                return null;
            }

            var layers = new Layer[resource.Layers.Length];
            for (var index = 0; index < resource.Layers.Length; index++)
            {
                var config = resource.Layers[index];
                // The updater and renderer are chosen only from the layer's particle flags, so two
                // configs with equal flags get the same kind of processors.
                EmotionParticlesFactory.GetProcessors(
                    config.ParticlesFlags, out var processors);

                var layer = new Layer(
                    processors.Updater,
                    processors.Renderer,
                    config.Capacity);

                if (config.BirthLayerIndex >= 0)
                {
                    // BirthLayerIndex is a backward offset from the current layer, not an absolute
                    // index: at index 3 with an offset of 1 the birth layer is layers[2]. An
                    // offset larger than the current index throws IndexOutOfRangeException.
                    layer.BirthLayer = layers[index - config.BirthLayerIndex];
                }

                if (config.DeathLayerIndex >= 0)
                {
                    // DeathLayerIndex uses the same backward offset as the birth link, so it can
                    // only reach a slot at or before this one.
                    layer.DeathLayer = layers[index - config.DeathLayerIndex];
                }

                layer.SpriteFrameSheet = config.Sprite;
                layer.KeyFrames = config.KeyFrames;

                layer.Emitter.LifeTime = config.Emitter.LifeTime;
                layer.Emitter.LifeTimeVariance = config.Emitter.LifeTimeVariance;
                layer.Emitter.EmitterPosition = config.Emitter.EmitterPosition;
                layer.Emitter.PositionVariance = config.Emitter.PositionVariance;
                layer.Emitter.DirectionOrigin = config.Emitter.DirectionOrigin;

                layer.Emitter.SpeedInheritance = config.Emitter.SpeedInheritance;
                layer.Emitter.ColorInheritance = config.Emitter.ColorInheritance;
                layer.Emitter.SizeInheritance = config.Emitter.SizeInheritance;

                layer.Emitter.Angle = config.Emitter.Angle;
                layer.Emitter.AngleVariance = config.Emitter.AngleVariance;
                // The emission rate goes into EmitterEnvironment, next to the emit window and
                // limits below, rather than onto the emitter with the other per-particle values.
                layer.EmitterEnvironment.EmissionRate = config.Emitter.EmissionRate;
                layer.Emitter.Speed = config.Emitter.Speed;
                layer.Emitter.SpeedVariance = config.Emitter.SpeedVariance;
                layer.Emitter.TangentialAccel = config.Emitter.TangentialAccel;
                layer.Emitter.TangentialAccelVariance = config.Emitter.TangentialAccelVariance;
                layer.Emitter.RadialAccel = config.Emitter.RadialAccel;
                layer.Emitter.RadialAccelVariance = config.Emitter.RadialAccelVariance;
                layer.Emitter.FrameSpeed = config.Emitter.FrameSpeed;
                layer.Emitter.FrameSpeedVariance = config.Emitter.FrameSpeedVariance;

                layer.Emitter.Loopback = config.Emitter.Loopback;

                layer.EmitterEnvironment.StartEmitTimePercent = config.Emitter.StartEmitTimePercent;
                layer.EmitterEnvironment.EndEmitTimePercent = config.Emitter.EndEmitTimePercent;
                layer.EmitterEnvironment.Duration = config.Emitter.Duration;
                layer.EmitterEnvironment.EmitProbability = config.Emitter.EmitProbability;
                layer.EmitterEnvironment.InitialParticleCount = config.Emitter.InitialParticleCount;
                layer.EmitterEnvironment.ParticleLimit = config.Emitter.ParticleLimit;

                layer.PhysicsEnvironment.MagneticPoint = config.Emitter.MagneticPoint;
                layer.PhysicsEnvironment.MagneticForce = config.Emitter.MagneticForce;
                layer.PhysicsEnvironment.Gravity = config.Emitter.Gravity;
                layer.PhysicsEnvironment.Wind = config.Emitter.Wind;
                layer.PhysicsEnvironment.BlendPosition = config.Emitter.BlendPosition;
                layer.PhysicsEnvironment.BlendAlphaMultiplier = config.Emitter.BlendAlphaMultiplier;
                layer.PhysicsEnvironment.AirResistance = config.Emitter.AirResistance;
                layer.PhysicsEnvironment.TurbulenceAffectPosition = config.Emitter.TurbulenceAffectPosition;
                layer.PhysicsEnvironment.TurbulenceEvolution = config.Emitter.TurbulenceEvolution;
                layer.PhysicsEnvironment.TurbulenceAffectSize = config.Emitter.TurbulenceAffectSize;
                layer.PhysicsEnvironment.TurbulenceFadeInTime = config.Emitter.TurbulenceFadeInTime;

                layer.PhysicsEnvironment.StartPoint = config.Emitter.StartPoint;
                layer.PhysicsEnvironment.CPoint1 = config.Emitter.CPoint1;
                layer.PhysicsEnvironment.CPoint2 = config.Emitter.CPoint2;
                layer.PhysicsEnvironment.EndPoint = config.Emitter.EndPoint;

                // The config's EmitterFunction value selects an entry in
                // EmitterFunctions.Functions, and the grid, circle, bezier and line parameters
                // below are set alongside it.
                layer.EmitterFunction = EmitterFunctions.Functions[config.Emitter.EmitterFunction];
                layer.EmitterFunctionParameters.GridRowCount = config.Emitter.GridRowCount;
                layer.EmitterFunctionParameters.GridColumnCount = config.Emitter.GridColumnCount;
                layer.EmitterFunctionParameters.CircleEmitterRadius = config.Emitter.CircleEmitterRadius;
                layer.EmitterFunctionParameters.GridEmitterSize.Width = config.Emitter.GridEmitterWidth;
                layer.EmitterFunctionParameters.GridEmitterSize.Height = config.Emitter.GridEmitterHeight;
                layer.EmitterFunctionParameters.CubicBezier = config.Emitter.CubicBezier;
                layer.EmitterFunctionParameters.PointLines = config.Emitter.PointLines;
                // Updaters generated for the older layout read the key frames and the emitter shape
                // from the emitter itself.
                layer.Emitter.KeyFrames = config.KeyFrames;
                // This is built only after the function and all its parameters are assigned above,
                // so it is created from the finished shape settings.
                layer.Emitter.Function = new EmitterFunction(layer.EmitterFunction, layer.EmitterFunctionParameters);

                if (config.ColorMaskImage != null)
                {
                    // Any format other than Rgba8888 aborts the whole build, including any layers
                    // already made in this call.
                    if (config.ColorMaskImage.GetFormat() != Graphics.SurfaceFormat.Rgba8888)
                    {
                        throw new NotSupportedException("only Rgba8888 format supported for color mask");
                    }

                    layer.Emitter.ColorMaskImage = config.ColorMaskImage.GetData();
                    // The size is stored next to the raw pixel data because the data alone carries
                    // no width or height.
                    layer.Emitter.ColorMaskImageSize = new Size(config.ColorMaskImage.GetWidth(), config.ColorMaskImage.GetHeight());
                }

                // add turbulence map
                if (config.TurbulenceMap != null)
                {
                    var format = config.TurbulenceMap.GetFormat();
                    // Only single-channel formats are accepted, so each texel of the turbulence
                    // map is one value.
                    if (format != Graphics.SurfaceFormat.Luminance8 &&
                        format != Graphics.SurfaceFormat.Alpha8)
                    {
                        throw new NotSupportedException("only Luminance or Alpha format supported for turbulence");
                    }

                    layer.PhysicsEnvironment.TurbulenceMapImage = config.TurbulenceMap.GetData();
                    layer.PhysicsEnvironment.TurbulenceMapImageSize =
                        new Size(config.TurbulenceMap.GetWidth(), config.TurbulenceMap.GetHeight());
                }

                // A layer is stored only after it is fully configured, so later iterations that
                // link back to it see a complete layer.
                layers[index] = layer;
            }

            // use the last layer as the emit layer
            var emitLayer = layers[layers.Length - 1];
            // The emitter capacity is applied only to this last layer and not to any earlier ones.
            emitLayer.SetEmittersCapacity(emittersCount);
            return emitLayer;
        }
    }
}
