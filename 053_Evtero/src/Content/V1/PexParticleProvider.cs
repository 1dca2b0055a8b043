/*
 * Reads a particle emitter definition from an XML stream into a ParticleDescription and converts
 * it on request into a ParticleResource. The constructor loads the document once, looks up each
 * named child of the root and hands it to a small typed helper that copies its attributes into an
 * element object. GetParticleResource then copies those values, mirroring angles and rotations as
 * 360 minus the value, negating the y of gravity and mapping integer blend codes to BlendFactor.
 * IsCompatible is a separate static check on the root name that can be run before constructing a
 * provider.
 */
using Evtero.Resource.Scene.V1;
using Evtero.Xml;

namespace Evtero.Content.V1
{
    public sealed class PexParticleProvider
    {
        /// <summary>
        /// Allocated up front and filled in place by the constructor; nothing else assigns it, so
        /// GetParticleResource reads whatever the constructor loaded.
        /// </summary>
        private ParticleDescription description = new ParticleDescription();

        /// <summary>
        /// The stream is consumed by Xml.Load, and any load or attribute read error propagates to
        /// the caller, unlike IsCompatible, which turns errors into false.
        /// </summary>
        public PexParticleProvider(System.IO.Stream st)
        {
            using (var doc = Evtero.Xml.Xml.Load(st))
            {
				// Each element is looked up by its exact name under the root and its attributes
				// are read straight away. The finish size variance is also taken under the
				// capitalised name that the machines' stored emitters use.
				description.Texture = ReadTextureElement(doc.Root.Element("texture"));

				// Position and gravity elements carry x and y attributes; the scalar elements
				// below carry a single value attribute.
				description.SourcePosition = ReadVectorElement(doc.Root.Element("sourcePosition"));
				description.SourcePositionVariance = ReadVectorElement(doc.Root.Element("sourcePositionVariance"));

				description.Speed = ReadFloatElement(doc.Root.Element("speed"));
				description.SpeedVariance = ReadFloatElement(doc.Root.Element("speedVariance"));

				description.LifeSpan = ReadFloatElement(doc.Root.Element("particleLifeSpan"));
				// Lookups are exact, so this variance is found only under particleLifespanVariance
				// with a lower-case s, unlike particleLifeSpan above.
				description.LifeSpanVariance = ReadFloatElement(doc.Root.Element("particleLifespanVariance"));

				description.Angle = ReadFloatElement(doc.Root.Element("angle"));
				description.AngleVariance = ReadFloatElement(doc.Root.Element("angleVariance"));

				description.Gravity = ReadVectorElement(doc.Root.Element("gravity"));
				description.RadialAcceleration = ReadFloatElement(doc.Root.Element("radialAcceleration"));
				description.TangentialAcceleration = ReadFloatElement(doc.Root.Element("tangentialAcceleration"));
				description.RadialAccelVariance = ReadFloatElement(doc.Root.Element("radialAccelVariance"));
				description.TangentialAccelVariance = ReadFloatElement(doc.Root.Element("tangentialAccelVariance"));

				// Colour elements carry red, green, blue and alpha attributes, all kept as floats.
				description.StartColor = ReadColorElement(doc.Root.Element("startColor"));
				description.StartColorVariance = ReadColorElement(doc.Root.Element("startColorVariance"));
				description.FinishColor = ReadColorElement(doc.Root.Element("finishColor"));
				description.FinishColorVariance = ReadColorElement(doc.Root.Element("finishColorVariance"));

				description.MaxParticles = ReadIntElement(doc.Root.Element("maxParticles"));

				description.StartParticleSize = ReadFloatElement(doc.Root.Element("startParticleSize"));
				description.StartParticleSizeVariance = ReadFloatElement(doc.Root.Element("startParticleSizeVariance"));
				description.FinishParticleSize = ReadFloatElement(doc.Root.Element("finishParticleSize"));
				description.FinishParticleSizeVariance = ReadFloatElement(doc.Root.Element("finishParticleSizeVariance") ?? doc.Root.Element("FinishParticleSizeVariance"));
				description.Duration = ReadFloatElement(doc.Root.Element("duration"));

				// Blend functions stay as raw integers here and are mapped to BlendFactor only in
				// GetParticleResource.
				description.BlendFuncSource = ReadIntElement(doc.Root.Element("blendFuncSource"));
				description.BlendFuncDestination = ReadIntElement(doc.Root.Element("blendFuncDestination"));

				description.RotationStart = ReadFloatElement(doc.Root.Element("rotationStart"));
				description.RotationStartVariance = ReadFloatElement(doc.Root.Element("rotationStartVariance"));
				description.RotationEnd = ReadFloatElement(doc.Root.Element("rotationEnd"));
				description.RotationEndVariance = ReadFloatElement(doc.Root.Element("rotationEndVariance"));
			}
		}

        /// <summary>
        /// Each Read helper wraps the attributes of one node in a new element object; this one
        /// takes only the value attribute, as an integer.
        /// </summary>
        private IntElement ReadIntElement(Evtero.Xml.XmlNode root)
        {
            var result = new IntElement();
            result.Value = root.ReadAttributeAsInt32("value");
            return result;
        }

        /// <summary>
        /// The four channels are read independently, so attribute order in the XML does not matter.
        /// </summary>
        private ColorElement ReadColorElement(Evtero.Xml.XmlNode root)
        {
            var result = new ColorElement();
            result.Red = root.ReadAttributeAsFloat("red");
            result.Blue = root.ReadAttributeAsFloat("blue");
            result.Alpha = root.ReadAttributeAsFloat("alpha");
            result.Green = root.ReadAttributeAsFloat("green");
            return result;
        }

        private FloatElement ReadFloatElement(Evtero.Xml.XmlNode root)
        {
            var result = new FloatElement();
            result.Value = root.ReadAttributeAsFloat("value");
            return result;
        }

        /// <summary>
        /// Only x and y are read, since the vector is two-dimensional.
        /// </summary>
        private VectorElement ReadVectorElement(Evtero.Xml.XmlNode root)
        {
            var result = new VectorElement();
            result.X = root.ReadAttributeAsFloat("x");
            result.Y = root.ReadAttributeAsFloat("y");
            return result;
        }
        
        /// <summary>
        /// Only the texture name is kept; GetParticleResource passes it through as a plain string.
        /// </summary>
        private TextureElement ReadTextureElement(Evtero.Xml.XmlNode root)
        {
            var result = new TextureElement();
            result.Name = root.ReadAttributeAsString("name");
            return result;
        }

        /// <summary>
        /// Loads the stream only to inspect the root name, so a root named particleEmitterConfig
        /// gives true; any exception, including one from a missing root, gives false. The stream
        /// position is not restored afterwards.
        /// </summary>
        public static bool IsCompatible(System.IO.Stream st)
        {
            try
            {
                using (var doc = Evtero.Xml.Xml.Load(st))
                {
                    return doc.Root.Name == "particleEmitterConfig";
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the numeric codes stored in the file to BlendFactor values; for example 770 gives
        /// SrcAlpha and 771 gives OneMinusSrcAlpha, while 0 and any unlisted code, say 5, fall
        /// through to the initial Zero.
        /// </summary>
        private static Evtero.Graphics.States.BlendFactor ToBlendFactor(int func)
        {
            Evtero.Graphics.States.BlendFactor result = Evtero.Graphics.States.BlendFactor.Zero;

            switch (func)
            {
                case 1: { result = Evtero.Graphics.States.BlendFactor.One; break; }
                case 770: { result = Evtero.Graphics.States.BlendFactor.SrcAlpha; break; }
                case 771: { result = Evtero.Graphics.States.BlendFactor.OneMinusSrcAlpha; break; }
                case 772: { result = Evtero.Graphics.States.BlendFactor.DstAlpha; break; }
                case 773: { result = Evtero.Graphics.States.BlendFactor.OneMinusDstAlpha; break; }
                case 774: { result = Evtero.Graphics.States.BlendFactor.DstColor; break; }
                case 775: { result = Evtero.Graphics.States.BlendFactor.OneMinusDstColor; break; }
                case 0: { break; }
            }

            return result;
        }

        /// <summary>
        /// Builds a new ParticleResource on each call without changing description, so repeated
        /// calls give equal results; most values are copied as they are.
        /// </summary>
        public ParticleResource GetParticleResource()
        {
            var result = new ParticleResource();

            if (description != null)
            {
                // Angles are mirrored as 360 minus the value with no wrapping: 90 gives 270, 0
                // gives 360 and 400 gives -40; the variance is copied unchanged.
                result.Angle = 360 - description.Angle.Value;
                result.AngleVariance = description.AngleVariance.Value;
                result.Duration = description.Duration.Value;
                result.FinishColor = description.FinishColor.ToColorF();
                result.FinishColorVariance = description.FinishColorVariance.ToColorF();
                result.StartColor = description.StartColor.ToColorF();
                result.StartColorVariance = description.StartColorVariance.ToColorF();
                // Gravity keeps x and negates y, so (0, 10) becomes (0, -10).
                result.Gravity = new Evtero.Vector2D(description.Gravity.X, -description.Gravity.Y);
                result.LifeSpan = description.LifeSpan.Value;
                result.LifeSpanVariance = description.LifeSpanVariance.Value;
                result.MaxParticles = description.MaxParticles.Value;
                result.RadialAcceleration = description.RadialAcceleration.Value;
                result.RadialAccelVariance = description.RadialAccelVariance.Value;
                result.TangentialAcceleration = description.TangentialAcceleration.Value;
                result.TangentialAccelVariance = description.TangentialAccelVariance.Value;
                result.Speed = description.Speed.Value;
                result.SpeedVariance = description.SpeedVariance.Value;
                // Rotations use the same 360-minus mirroring as the angle.
                result.RotationStart = 360 - description.RotationStart.Value;
                result.RotationStartVariance = description.RotationStartVariance.Value;
                result.RotationEnd = 360 - description.RotationEnd.Value;
                result.RotationEndVariance = description.RotationEndVariance.Value;
                result.StartParticleSize = description.StartParticleSize.Value;
                result.StartParticleSizeVariance = description.StartParticleSizeVariance.Value;
                result.FinishParticleSize = description.FinishParticleSize.Value;
                result.FinishParticleSizeVariance = description.FinishParticleSizeVariance.Value;
                result.SourcePosition = description.SourcePosition.ToVector2D();
                result.SourcePositionVariance = description.SourcePositionVariance.ToVector2D();
                result.Texture = description.Texture.Name;
                // Both blend codes go through ToBlendFactor, so unrecognised codes end up as Zero.
                result.BlendFuncSource = ToBlendFactor(description.BlendFuncSource.Value);
                result.BlendFuncDestination = ToBlendFactor(description.BlendFuncDestination.Value);
            }

            return result;
        }
    }
}
