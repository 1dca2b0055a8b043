namespace Evtero.Graphics {
    public abstract class VideoTexture : Texture2D {
        /// <summary>
        /// The single level has its pitch set to the full surface size of the format at this width
        /// and height.
        /// </summary>
        protected VideoTexture (IGraphicsDevice device, SurfaceFormat format, int width, int height) : base (device, format, new LevelDescription[] { new LevelDescription { Width = width, Height = height, Pitch = Texture.SurfaceSize (format, width, height) } }, false) {}
    }
}
namespace Evtero.Graphics.Effects {
    public class OesConversion : Effect, IOesConversion {
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.OesConversionIntType;
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.OesConversionInterface;

        public OesConversion (RenderSupport renderSupport) : base (renderSupport, IntType, InterfaceMask) {}
        public override AbstractProgram Begin (IDeviceContext context, ulong defines) {
            Texture texture = context.Textures[0];
            // With no texture in slot 0 the program is picked with bit 2, and otherwise with that
            // texture's own defines; the 0x8000000000 bit is always set on top.
            defines |= ((texture == null) ? 2UL : texture.ProgramDefines) | 0x8000000000UL;
            return GetProgram (1, defines);
        }

        public override void End (IDeviceContext context) { }

        public override bool Equals (Effect other) {
            return (other is OesConversion);
        }
    }
}
namespace Evtero.Graphics.Effects {
    public class Yuv420BiPlanarConversion : Effect, IYuv420BiPlanarConversion {
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.Yuv420BiPlanarConversionIntType;
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.Yuv420BiPlanarConversionInterface;

        public Yuv420BiPlanarConversion(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask) { }
        public Texture2D UvTexture { get; set; }
        
        public override AbstractProgram Begin(IDeviceContext context, ulong defines) {
            Texture[] textures = context.Textures;
            Texture texture = textures [0];
            defines |= ((texture == null) ? 2UL : texture.ProgramDefines) | 0x8000000000UL;
            // Slot 1 is only filled here, so End must clear it or the previous UV plane stays
            // bound for the next effect.
            textures [1] = UvTexture;
            return GetProgram (1, defines);
        }

        public override void End(IDeviceContext context) {
            context.Textures [1] = null;
        }

        public override bool Equals(Effect other) {
            Yuv420BiPlanarConversion conversion;
            if ((conversion = other as Yuv420BiPlanarConversion) != null)
                return conversion.UvTexture == UvTexture;
            return false;
        }
    }
}
namespace Evtero.Graphics.Effects {
    public interface IYuv420BiPlanarConversion {
        Texture2D UvTexture { set; }
    }
}
namespace Evtero.Graphics.Effects {
    public partial class EdgeMask : Effect, IEdgeMask {
        /// <summary>
        /// Sets the texture used for masking. This is important for gradients as
        /// edges will produce uneven (e.g. opaque to transparent). The Origin
        /// (e.g. top left or bottom right) <b>must match</b> the masking texture
        /// and this will also fix the mask if the texture is partially transparent.
        /// Provide a null value if masking with a single solid shape. Start/End
        /// values or custom progress will be meaningless in this mode.
        /// </summary>
        /// <param name="texture">the masking texture, or null.</param>
        public void SetTexture(Texture2D texture) {
            _texture = texture;
            // With a null texture the previous inverse dimensions stay in the parameters
            // unchanged.
            if (texture != null) {
                _parameters.MaskUnit4.TextureInverseDimension.X = texture.InverseWidth;
                _parameters.MaskUnit4.TextureInverseDimension.Y = texture.InverseHeight;
            }
        }
        public void SetParameters(ref TransformOrigin2D transform) {
            _parameters.MaskUnit4.Position = transform.Position;
            _parameters.MaskUnit4.Origin = transform.Origin;
            // The inverse of the transform is stored, not the transform itself.
            Matrix2D.Invert(ref transform.Transform, out _parameters.MaskUnit4.Transform);
        }
        /// <summary>
        /// The edge value in normalized units. This will normally
        /// be the progress property of an effect modulo the active
        /// marquee distance.
        /// </summary>
        public float Edge {
            set { _parameters.Factor = value; }
        }
        /// <summary>
        /// Changes the falloff curve for the reveal. A traditional Photoshop
        /// marching mask would be 0, but gradient falloff is normally desired.
        /// This value is always clamped to [0, 1].
        /// </summary>
        public float SmoothStep {
            set { _parameters.SmoothStep = value; }
        }

        static EdgeMask() {
            InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.EdgeMaskInterface;
            IntType = EffectRegistrator.DefaultEffectRegistrator.EdgeMaskIntType;
        }

        public override AbstractProgram Begin(
            IDeviceContext context, ulong defs
        ) {
            // The 0x4000000000 bit is set only while Enable is true, and the program is chosen
            // from this bit and the slot 0 texture defines.
            defs |= Enable ? 0x4000000000UL : (ulong) 0;
            // The masking texture goes in slot 7, and End sets that slot back to null.
            context.Textures[7] = _texture;
            Texture dt = context.Textures[0];
            AbstractProgram program = GetProgram(
                1, ((ulong) ((dt == null) ? 2UL : dt.ProgramDefines)) | defs
            );
            // Parameters are uploaded after GetProgram because SetData needs the program it writes
            // into.
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context) {
            context.Textures[7] = null;
        }

        public override unsafe bool Equals(Effect other) {
            EdgeMask em = other as EdgeMask;
            // Begin draws with the texture, Enable and the whole parameter block, so two masks are
            // equal only when all of them are.
            if ((em == null) || (em._texture != _texture) || (em.Enable != Enable))
                return false;
            fixed (DefaultProgramParams* o = &em._parameters)
            fixed (DefaultProgramParams* t = &_parameters)
                return Evtero.Utils.UnsafeExtension.Compare((byte*) o, (byte*) t, sizeof(DefaultProgramParams));
        }
    }
}
