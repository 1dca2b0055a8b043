/*
 * Builds a particle system resource from its package record. ReadParticles walks the layer list,
 * gathers each layer's keyframes, and hands the layer record to ToEmitterResource. That method
 * copies the emitter record's fields into an EmitterResource and resolves its names and vectors.
 * Name and turbulence indices are range-checked, giving null or leaving the field unset when out
 * of range. The other indices are used as they stand.
 */
using Evtero.Particles.Emotion;
using Evtero.Resource.Particles;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    /// <summary>
    /// Particle systems of a package: a ParticlesData record lists its layers (ParticleLayerData2),
    /// each with its emitter (EmitterData2) and keyframes (KeyFrame2). Name indices below zero mean
    /// no sprite, mask or turbulence map; a layer's extra int array, when it has four entries,
    /// names the vectors of the emitter's shape (start, two control points, end).
    /// </summary>
    public unsafe partial class BinaryPackage
    {
        private ParticlesResource ReadParticles(int index)
        {
            var data = Section<ParticlesData>(SectionFetcher.ParticlesSection)[index];
            // An int array of layer record positions, in the order the layers take in the result.
            var layerIndices = GetIntArray(data.LayersIndicesIndex);
            var layerRecords = Section<ParticleLayerData2>(SectionFetcher.ParticleLayer2Section);
            var layers = new ParticleLayerResource[layerIndices.Length];
            for (int i = 0; i < layers.Length; i++)
            {
                // layerIndices[i] is a record position in the layer section, not a layer number
                // within this system.
                var layer = layerRecords[layerIndices[i]];
                // Keyframes are gathered the same way and kept as the raw KeyFrame2 records.
                var keyFrameIndices = GetIntArray((uint)layer.KeyFramesIndicesIndex);
                var keyFrameRecords = Section<KeyFrame2>(SectionFetcher.ParticleKeyFrame2Section);
                var keyFrames = new KeyFrame2[keyFrameIndices.Length];
                for (int k = 0; k < keyFrames.Length; k++)
                    keyFrames[k] = keyFrameRecords[keyFrameIndices[k]];
                // The emitter is built from the same layer record, which carries both the emitter
                // index and the shape array.
                layers[i] = new ParticleLayerResource(ToEmitterResource(layer), keyFrames, layer.Capacity,
                    (ParticlesFlags)layer.ParticlesFlags, layer.BirthIndex, layer.DeathIndex);
            }
            return new ParticlesResource(layers);
        }

        private EmitterResource ToEmitterResource(ParticleLayerData2 layer)
        {
            // The emitter record is found by the layer's EmitterIndex. The copy below is field for
            // field, with no conversion.
            var e = Section<EmitterData2>(SectionFetcher.ParticleEmitter2Section)[layer.EmitterIndex];
            var vectors = Section<Vector2D>(SectionFetcher.Vector2DSection);
            var result = new EmitterResource
            {
                ParticleLimit = e.ParticleLimit,
                EmitterFunction = e.EmitterFunction,
                InitialParticleCount = e.InitialParticleCount,
                EmitProbability = e.EmitProbability,
                Duration = e.Duration,
                StartEmitTimePercent = e.StartEmitTimePercent,
                EndEmitTimePercent = e.EndEmitTimePercent,
                EmissionRate = e.EmissionRate,
                EmitterPosition = e.EmitterPosition,
                PositionVariance = e.PositionVariance,
                DirectionOrigin = e.DirectionOrigin,
                MagneticPoint = e.MagneticPoint,
                MagneticForce = e.MagneticForce,
                Gravity = e.Gravity,
                Wind = e.Wind,
                BlendPosition = e.BlendPosition,
                BlendAlphaMultiplier = e.BlendAlphaMultiplier,
                CircleEmitterRadius = e.CircleEmitterRadius,
                GridColumnCount = e.GridColumnCount,
                GridRowCount = e.GridRowCount,
                GridEmitterWidth = e.GridEmitterWidth,
                GridEmitterHeight = e.GridEmitterHeight,
                AirResistance = e.AirResistance,
                SpeedInheritance = e.SpeedInheritance,
                ColorInheritance = e.ColorInheritance,
                SizeInheritance = e.SizeInheritance,
                LifeTime = e.LifeTime,
                LifeTimeVariance = e.LifeTimeVariance,
                Angle = e.Angle,
                AngleVariance = e.AngleVariance,
                Speed = e.Speed,
                SpeedVariance = e.SpeedVariance,
                TangentialAccel = e.TangentialAccel,
                TangentialAccelVariance = e.TangentialAccelVariance,
                RadialAccel = e.RadialAccel,
                RadialAccelVariance = e.RadialAccelVariance,
                FrameSpeed = e.FrameSpeed,
                FrameSpeedVariance = e.FrameSpeedVariance,
                Loopback = e.Loopback,
                SpriteName = NameOrNull(e.SpriteNameIndex),
                ColorMaskName = NameOrNull(e.ColorMaskNameIndex),
                TurbulenceMapName = NameOrNull(e.TurbulenceMapNameIndex),
                TurbulenceAffectPosition = e.TurbulenceAffectPosition,
                TurbulenceAffectSize = e.TurbulenceAffectSize,
                TurbulenceFadeInTime = e.TurbulenceFadeInTime,
            };
            // The index is checked against both ends, so a negative or too-large index leaves
            // TurbulenceEvolution at its default.
            if (e.TurbulenceAreaIndex >= 0 && e.TurbulenceAreaIndex < vectors.Length)
                result.TurbulenceEvolution = vectors[e.TurbulenceAreaIndex];
            var shape = GetIntArray(layer.IndicesArrayIndex);
            // Any other length, including an empty array, leaves all four points at their
            // defaults. With [3, 9, 10, 4], the start is vector 3, the control points are vectors
            // 9 and 10, and the end is vector 4.
            if (shape.Length == 4)
            {
                result.StartPoint = vectors[shape[0]];
                result.CPoint1 = vectors[shape[1]];
                result.CPoint2 = vectors[shape[2]];
                result.EndPoint = vectors[shape[3]];
            }
            return result;
        }

        /// <summary>
        /// Negative or past-the-end indices give null rather than a string, so a missing sprite or
        /// map reads as absent.
        /// </summary>
        private string NameOrNull(int index) => index >= 0 && index < _strings.Length ? _strings[index] : null;
    }
}
