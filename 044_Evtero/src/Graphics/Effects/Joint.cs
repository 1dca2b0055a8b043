/*
 * Combines several color and texture features into one uber shader program per draw. Joint and
 * Joint2 are each built with a subset of their supported interface bits; the constructor turns
 * that subset into fixed program defines and fetches a comparer array for it. Begin adds sampling,
 * texture-function and mask defines, binds its extra textures to slots 1 to 7 and mask sampler
 * states, and uploads the shared parameter block; End must follow to clear slots 1 to 7. Equals
 * checks that interface masks match and then runs each comparer, which JointEffectComparersFactory
 * builds once per mask and reuses across instances.
 */
using System;
using System.Collections.Concurrent;
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class Joint : Effect, IBrightness, IContrast, ISaturation, IHue,
        IVertexColor, IColorOffset, IMask, IYuvConversion, IMultiTexture
    {
        /// <summary>
        /// Union of every feature bit Joint can support; the constructor's mask picks a subset of
        /// these.
        /// </summary>
        public static readonly uint InterfaceMask = Brightness.InterfaceMask | Contrast.InterfaceMask | Saturation.InterfaceMask | Hue.InterfaceMask |
            VertexColor.InterfaceMask | ColorOffset.InterfaceMask | Mask.InterfaceMask | YuvConversion.InterfaceMask | MultiTexture.InterfaceMask;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.JointIntType;
        /// <summary>
        /// One predicate per enabled feature, taken from the factory's shared cache, so instances
        /// with the same mask share one array.
        /// </summary>
        private readonly Func<Joint, Joint, bool>[] _comparers;
        /// <summary>
        /// Fixed by the constructor from the feature mask; Begin ORs it in on every call.
        /// </summary>
        private readonly ulong _defines;
        /// <summary>
        /// _texture is the mask texture bound to slot 4; _texture and _u are internal so the
        /// factory's comparers can read them.
        /// </summary>
        internal Texture2D _texture, _u;
        private Texture2D _v, _a;
        /// <summary>
        /// Block uploaded by Begin through SetData; the color properties, mask setter and YUV
        /// setter all write into it, and comparers read it, including raw bytes of its Mask part.
        /// </summary>
        internal DefaultProgramParams _parameters;

        public Joint(RenderSupport renderSupport, uint implementedInterfaceMask) : base(renderSupport, IntType, implementedInterfaceMask)
        {
            // Neutral defaults in the ColorAdjust order the properties use: X brightness 0, Y
            // saturation 1, Z contrast 1, W hue 0.
            _parameters.ColorAdjust.X = 0;
            _parameters.ColorAdjust.Y = 1;
            _parameters.ColorAdjust.Z = 1;
            _parameters.ColorAdjust.W = 0;
            // The mask block starts with an identity transform until SetMaskParameters fills it.
            _parameters.Mask.MaskMatrix = Matrix2D.Identity;
            TextureFunction = Graphics.TextureFunction.Modulate;
            // The array is sized by the number of set bits in the mask.
            _comparers = JointEffectComparersFactory.DefaultFactory.GetJointComparers(implementedInterfaceMask);
            if ((implementedInterfaceMask & VertexColor.InterfaceMask) != 0)
                _defines |= UberProgramDefines.VertexColor;
            if ((implementedInterfaceMask & YuvConversion.InterfaceMask) != 0)
                _defines |= UberProgramDefines.YuvConversion;
            // Any one of the four color adjustments turns on the shared ColorAdjust path, since
            // all four live in one vector.
            if ((implementedInterfaceMask & (Hue.InterfaceMask | Brightness.InterfaceMask | Contrast.InterfaceMask | Saturation.InterfaceMask)) != 0)
                _defines |= UberProgramDefines.ColorAdjust;
            if ((implementedInterfaceMask & ColorOffset.InterfaceMask) != 0)
                _defines |= UberProgramDefines.ColorOffset;
        }

        public float BrightnessFactor { get => _parameters.ColorAdjust.X; set => _parameters.ColorAdjust.X = value; }
        public float SaturationScale { get => _parameters.ColorAdjust.Y; set => _parameters.ColorAdjust.Y = value; }
        public float ContrastScale { get => _parameters.ColorAdjust.Z; set => _parameters.ColorAdjust.Z = value; }
        public float HueAngle { get => _parameters.ColorAdjust.W; set => _parameters.ColorAdjust.W = value; }
        public TextureFunction TextureFunction { get; set; }

        public void SetColor(ref ColorF color) => _parameters.Color = color;

        public MaskFlags MaskFlags { get; set; }

        /// <summary>
        /// The texture reference is stored even when null, but _parameters.Mask is rewritten only
        /// for a non-null texture, so a null call leaves the previous mask values in the block.
        /// </summary>
        public void SetMaskParameters(Texture2D texture, ref Vector2D sourcePosition, ref TransformOrigin2D transform)
        {
            _texture = texture;
            if (texture != null)
                Mask.SetParameters(texture, ref sourcePosition, ref transform, out _parameters.Mask);
        }

        /// <summary>
        /// The three planes are bound to slots 1, 2 and 3 in Begin; only the scale goes into the
        /// uploaded block.
        /// </summary>
        public void SetYuvParameters(Texture2D u, Texture2D v, Texture2D a, ref Vector2D scale)
        {
            _u = u;
            _v = v;
            _a = a;
            _parameters.YuvUvScale = scale;
        }

        public TextureFunction SecondTextureFunction { get; set; }
        public TextureFunction ThirdTextureFunction { get; set; }
        public TextureFunction FourthTextureFunction { get; set; }
        public Texture2D SecondTexture { get; set; }
        public Texture2D ThirdTexture { get; set; }
        public Texture2D FourthTexture { get; set; }

        /// <summary>
        /// Builds defines in order: caller defines, constructor defines, slot 0 sampling defines or
        /// Nearest when slot 0 is empty, then A8 and texture-function defines only when slot 0 has
        /// a texture. Example: a Joint with VertexColor, a bound first texture, no alpha plane and
        /// the default Modulate adds VertexColor and ModulateTextureFunction; with slot 0 empty no
        /// texture-function define is added.
        /// </summary>
        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            defs |= _defines;
            Texture[] textures = context.Textures;
            Texture firstTexture = textures[0];
            defs |= (ulong)(firstTexture != null ? firstTexture.ProgramDefines : TextureProgramDefine.Nearest);
            if (firstTexture != null)
            {
                if (_a != null)
                    defs |= UberProgramDefines.A8Texture;
                // Only Add and Modulate add a define; any other TextureFunction value leaves both
                // out.
                switch (TextureFunction)
                {
                    case Graphics.TextureFunction.Add:
                        defs |= UberProgramDefines.AddTextureFunction;
                        break;
                    case Graphics.TextureFunction.Modulate:
                        defs |= UberProgramDefines.ModulateTextureFunction;
                        break;
                }
            }
            // Mask and multi-texture defines are added only when those features were enabled in
            // the constructor, even though slots 4 to 7 are written below regardless.
            if ((ImplementedInterfacesMask & Mask.InterfaceMask) != 0)
                defs |= Mask.MaskDefines(MaskFlags, _texture);
            if ((ImplementedInterfacesMask & MultiTexture.InterfaceMask) != 0)
                defs |= MultiTexture.MultiTexturingDefines(SecondTexture, SecondTextureFunction, ThirdTexture, ThirdTextureFunction, FourthTexture, FourthTextureFunction);
            // All seven extra slots are overwritten on every Begin, nulls included, so nothing
            // from a previous effect stays bound: 1 U, 2 V, 3 alpha, 4 mask, 5 to 7 the extra
            // textures.
            textures[3] = _a;
            textures[1] = _u;
            textures[2] = _v;
            textures[4] = _texture;
            textures[5] = SecondTexture;
            textures[6] = ThirdTexture;
            textures[7] = FourthTexture;
            // Only sampler 4 is set, for the mask texture; samplers for slots 5 to 7 are left as
            // they are.
            context.SamplerStates[4] = Mask.SamplerState(MaskFlags, RenderSupport);
            // The program is chosen after every define is final, so changing any step above
            // changes which program variant is used.
            AbstractProgram program = GetProgram(ProgramType.Uber, defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        /// <summary>
        /// Clears slots 1 to 7 that Begin filled; slot 0 and the sampler states are left untouched.
        /// </summary>
        public override void End(IDeviceContext context)
        {
            Texture[] textures = context.Textures;
            textures[1] = null; // Disable U channel texture
            textures[2] = null; // Disable V channel texture
            textures[3] = null; // Disable A channel texture
            textures[4] = null; // Disable Mask texture
            textures[5] = null; // Disable second texture
            textures[6] = null; // Disable third texture
            textures[7] = null; // Disable fourth texture
        }

        /// <summary>
        /// Mask equality comes first, so both sides hold comparers for the same feature set; the
        /// first comparer that returns false ends the check.
        /// </summary>
        public override bool Equals(Effect other)
        {
            if (other is Joint ef && ImplementedInterfacesMask == ef.ImplementedInterfacesMask)
            {
                for (int i = 0; i < _comparers.Length; i++)
                {
                    if (!_comparers[i](this, ef))
                        return false;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Swaps Joint's single mask and multi-texture for four mask units and adds bi-planar and
    /// external-texture defines; slots 4 to 7 carry the four mask textures.
    /// </summary>
    public class Joint2 : Effect, IBrightness, IContrast, ISaturation, IHue, IVertexColor, IColorOffset,
        IYuvConversion, IMultiMask, IYuv420BiPlanar, IExternalTexture
    {
        public static readonly uint InterfaceMask = Brightness.InterfaceMask | Contrast.InterfaceMask | Saturation.InterfaceMask | Hue.InterfaceMask |
            VertexColor.InterfaceMask | ColorOffset.InterfaceMask | MultiMask.InterfaceMask | YuvConversion.InterfaceMask |
            Yuv420BiPlanar.InterfaceMask | ExternalTexture.InterfaceMask;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.Joint2IntType;
        private readonly Func<Joint2, Joint2, bool>[] _comparers;
        private readonly ulong _defines;
        /// <summary>
        /// The four mask unit textures, bound to slots 4 to 7, plus the U plane; internal so the
        /// factory's comparers can read them.
        /// </summary>
        internal Texture2D _texture1, _texture2, _texture3, _texture4, _u;
        private Texture2D _v, _a;
        internal DefaultProgramParams _parameters;

        /// <summary>
        /// Same neutral ColorAdjust defaults as Joint; the mask unit blocks stay at their default
        /// values until set.
        /// </summary>
        public Joint2(RenderSupport renderSupport, uint implementedInterfaceMask) : base(renderSupport, IntType, implementedInterfaceMask)
        {
            _parameters.ColorAdjust.X = 0;
            _parameters.ColorAdjust.Y = 1;
            _parameters.ColorAdjust.Z = 1;
            _parameters.ColorAdjust.W = 0;
            TextureFunction = Graphics.TextureFunction.Modulate;
            _comparers = JointEffectComparersFactory.DefaultFactory.GetJoint2Comparers(implementedInterfaceMask);
            if ((implementedInterfaceMask & VertexColor.InterfaceMask) != 0)
                _defines |= UberProgramDefines.VertexColor;
            if ((implementedInterfaceMask & YuvConversion.InterfaceMask) != 0)
                _defines |= UberProgramDefines.YuvConversion;
            if ((implementedInterfaceMask & (Hue.InterfaceMask | Brightness.InterfaceMask | Contrast.InterfaceMask | Saturation.InterfaceMask)) != 0)
                _defines |= UberProgramDefines.ColorAdjust;
            if ((implementedInterfaceMask & ColorOffset.InterfaceMask) != 0)
                _defines |= UberProgramDefines.ColorOffset;
            if ((implementedInterfaceMask & Yuv420BiPlanar.InterfaceMask) != 0)
                _defines |= UberProgramDefines.Yuv420BiPlanar;
            if ((implementedInterfaceMask & ExternalTexture.InterfaceMask) != 0)
                _defines |= UberProgramDefines.ExternalTexture;
        }

        public float BrightnessFactor { get => _parameters.ColorAdjust.X; set => _parameters.ColorAdjust.X = value; }
        public float SaturationScale { get => _parameters.ColorAdjust.Y; set => _parameters.ColorAdjust.Y = value; }
        public float ContrastScale { get => _parameters.ColorAdjust.Z; set => _parameters.ColorAdjust.Z = value; }
        public float HueAngle { get => _parameters.ColorAdjust.W; set => _parameters.ColorAdjust.W = value; }
        public TextureFunction TextureFunction { get; set; }

        public void SetColor(ref ColorF color) => _parameters.Color = color;

        public void SetYuvParameters(Texture2D u, Texture2D v, Texture2D a, ref Vector2D scale)
        {
            _u = u;
            _v = v;
            _a = a;
            _parameters.YuvUvScale = scale;
        }

        public MaskMode Mode { get; set; }
        public MultiMaskFlags MaskFlags { get; set; }

        /// <summary>
        /// Each mask unit setter follows the same rule: the texture is stored even when null, but
        /// the unit's block in _parameters is rewritten only for a non-null texture.
        /// </summary>
        public void SetMaskUnitParameters1(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture1 = texture;
            if (texture != null)
                MultiMask.SetParameters(texture, ref transform, out _parameters.MaskUnit1);
        }

        public void SetMaskUnitParameters2(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture2 = texture;
            if (texture != null)
                MultiMask.SetParameters(texture, ref transform, out _parameters.MaskUnit2);
        }

        public void SetMaskUnitParameters3(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture3 = texture;
            if (texture != null)
                MultiMask.SetParameters(texture, ref transform, out _parameters.MaskUnit3);
        }

        public void SetMaskUnitParameters4(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture4 = texture;
            if (texture != null)
                MultiMask.SetParameters(texture, ref transform, out _parameters.MaskUnit4);
        }

        /// <summary>
        /// Same define order as Joint.Begin; the mask defines depend on Mode, MaskFlags and all
        /// four unit textures together.
        /// </summary>
        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            defs |= _defines;
            Texture[] textures = context.Textures;
            Texture firstTexture = textures[0];
            defs |= (ulong)(firstTexture != null ? firstTexture.ProgramDefines : TextureProgramDefine.Nearest);
            if (firstTexture != null)
            {
                if (_a != null)
                    defs |= UberProgramDefines.A8Texture;
                switch (TextureFunction)
                {
                    case Graphics.TextureFunction.Add:
                        defs |= UberProgramDefines.AddTextureFunction;
                        break;
                    case Graphics.TextureFunction.Modulate:
                        defs |= UberProgramDefines.ModulateTextureFunction;
                        break;
                }
            }
            if ((ImplementedInterfacesMask & MultiMask.InterfaceMask) != 0)
                defs |= MultiMask.MultiMaskDefines(Mode, MaskFlags, _texture1, _texture2, _texture3, _texture4);
            textures[3] = _a;
            textures[1] = _u;
            textures[2] = _v;
            textures[4] = _texture1;
            textures[5] = _texture2;
            textures[6] = _texture3;
            textures[7] = _texture4;
            // Each mask sampler is picked from its own NearestMaskN flag, so each unit's sampler
            // follows its own setting.
            Graphics.States.SamplerState[] samplerStates = context.SamplerStates;
            samplerStates[4] = MultiMask.SamplerState(MaskFlags, MultiMaskFlags.NearestMask1, RenderSupport);
            samplerStates[5] = MultiMask.SamplerState(MaskFlags, MultiMaskFlags.NearestMask2, RenderSupport);
            samplerStates[6] = MultiMask.SamplerState(MaskFlags, MultiMaskFlags.NearestMask3, RenderSupport);
            samplerStates[7] = MultiMask.SamplerState(MaskFlags, MultiMaskFlags.NearestMask4, RenderSupport);
            AbstractProgram program = GetProgram(ProgramType.Uber, defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        /// <summary>
        /// Clears the same slots 1 to 7 that Begin set.
        /// </summary>
        public override void End(IDeviceContext context)
        {
            Texture[] textures = context.Textures;
            textures[1] = null; // Disable U channel texture
            textures[2] = null; // Disable V channel texture
            textures[3] = null; // Disable A channel texture
            textures[4] = null; // Disable mask texture1
            textures[5] = null; // Disable mask texture2
            textures[6] = null; // Disable mask texture3
            textures[7] = null; // Disable mask texture4
        }

        public override bool Equals(Effect other)
        {
            if (other is Joint2 ef && ImplementedInterfacesMask == ef.ImplementedInterfacesMask)
            {
                for (int i = 0; i < _comparers.Length; i++)
                {
                    if (!_comparers[i](this, ef))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shares the _u field that SetYuvParameters sets and Begin binds to slot 1, so either
        /// route changes the U texture and what the comparers see.
        /// </summary>
        public Texture2D UvTexture { get => _u; set => _u = value; }
    }

    /// <summary>
    /// The caches are static, so every factory instance shares the arrays built per interface mask.
    /// </summary>
    public class JointEffectComparersFactory
    {
        public static JointEffectComparersFactory DefaultFactory = new JointEffectComparersFactory();
        private static readonly ConcurrentDictionary<uint, Func<Joint, Joint, bool>[]> Dict1 = new ConcurrentDictionary<uint, Func<Joint, Joint, bool>[]>();
        private static readonly ConcurrentDictionary<uint, Func<Joint2, Joint2, bool>[]> Dict2 = new ConcurrentDictionary<uint, Func<Joint2, Joint2, bool>[]>();

        /// <summary>
        /// On a cache miss it builds comparers in a fixed feature order. Two threads may build the
        /// same array at once; TryAdd keeps the first, and the other thread still returns its own
        /// equivalent array.
        /// </summary>
        public Func<Joint, Joint, bool>[] GetJointComparers(uint implementedInterfaceMask)
        {
            if (!Dict1.TryGetValue(implementedInterfaceMask, out Func<Joint, Joint, bool>[] funcs))
            {
                // Sized by the number of set bits; each enabled feature fills one entry.
                funcs = new Func<Joint, Joint, bool>[MathHelper.BitsCount(implementedInterfaceMask)];
                int idx = 0;
                // Mask comparer: same texture reference and flags, then a byte comparison of the
                // Mask block, so floats must match bit for bit. Both blocks are pinned with fixed
                // because _parameters lives inside heap objects the garbage collector may move.
                if ((Mask.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) =>
                    {
                        if (ef1._texture == ef2._texture && ef1.MaskFlags == ef2.MaskFlags)
                        {
                            unsafe
                            {
                                fixed (DefaultProgramParams* ptr = &ef1._parameters)
                                fixed (DefaultProgramParams* ptr2 = &ef2._parameters)
                                {
                                    var src = (byte*)&ptr->Mask;
                                    var dst = (byte*)&ptr2->Mask;
                                    return UnsafeExtension.Compare(src, dst, sizeof(MaskParameters));
                                }
                            }
                        }
                        return false;
                    };
                // ColorOffset compares the Color block through ColorF.EqualsRgb.
                if ((ColorOffset.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ColorF.EqualsRgb(ref ef1._parameters.Color, ref ef2._parameters.Color);
                if ((Brightness.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.X == ef2._parameters.ColorAdjust.X;
                if ((Contrast.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.Z == ef2._parameters.ColorAdjust.Z;
                if ((Saturation.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.Y == ef2._parameters.ColorAdjust.Y;
                if ((Hue.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.W == ef2._parameters.ColorAdjust.W;
                // The VertexColor feature is checked through TextureFunction, and the
                // YuvConversion feature through the U texture reference alone.
                if ((VertexColor.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1.TextureFunction == ef2.TextureFunction;
                if ((YuvConversion.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx++] = (ef1, ef2) => ef1._u == ef2._u;
                // This entry always returns false, so two Joints with multi-texture enabled never
                // compare equal; its index is not advanced because nothing follows.
                if ((MultiTexture.InterfaceMask & implementedInterfaceMask) != 0)
                    funcs[idx] = (ef1, ef2) => false;
                Dict1.TryAdd(implementedInterfaceMask, funcs);
            }
            return funcs;
        }

        /// <summary>
        /// Same lookup, build and TryAdd pattern as GetJointComparers, for Joint2's features.
        /// </summary>
        public Func<Joint2, Joint2, bool>[] GetJoint2Comparers(uint implementedInterfaceMask)
        {
            if (!Dict2.TryGetValue(implementedInterfaceMask, out Func<Joint2, Joint2, bool>[] result))
            {
                result = new Func<Joint2, Joint2, bool>[MathHelper.BitsCount(implementedInterfaceMask)];
                int idx = 0;
                // MultiMask comparer: Mode and MaskFlags must match, then each enabled unit needs
                // the same texture and byte-equal parameters; units whose enable flag is clear are
                // skipped, so old data left in them does not affect equality. Example: with only
                // EnableMask2 set, only _texture2 and MaskUnit2 are compared.
                if ((MultiMask.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) =>
                    {
                        if (ef1.Mode == ef2.Mode && ef1.MaskFlags == ef2.MaskFlags)
                        {
                            if ((ef1.MaskFlags & MultiMaskFlags.EnableMask1) != 0)
                            {
                                if (ef1._texture1 != ef2._texture1)
                                    return false;
                                unsafe
                                {
                                    fixed (DefaultProgramParams* ptr = &ef1._parameters)
                                    fixed (DefaultProgramParams* ptr2 = &ef2._parameters)
                                    {
                                        var src = (byte*)&ptr->MaskUnit1;
                                        var dst = (byte*)&ptr2->MaskUnit1;
                                        if (!UnsafeExtension.Compare(src, dst, sizeof(MaskUnitParameters)))
                                            return false;
                                    }
                                }
                            }
                            if ((ef1.MaskFlags & MultiMaskFlags.EnableMask2) != 0)
                            {
                                if (ef1._texture2 != ef2._texture2)
                                    return false;
                                unsafe
                                {
                                    fixed (DefaultProgramParams* ptr = &ef1._parameters)
                                    fixed (DefaultProgramParams* ptr2 = &ef2._parameters)
                                    {
                                        var src = (byte*)&ptr->MaskUnit2;
                                        var dst = (byte*)&ptr2->MaskUnit2;
                                        if (!UnsafeExtension.Compare(src, dst, sizeof(MaskUnitParameters)))
                                            return false;
                                    }
                                }
                            }
                            if ((ef1.MaskFlags & MultiMaskFlags.EnableMask3) != 0)
                            {
                                if (ef1._texture3 != ef2._texture3)
                                    return false;
                                unsafe
                                {
                                    fixed (DefaultProgramParams* ptr = &ef1._parameters)
                                    fixed (DefaultProgramParams* ptr2 = &ef2._parameters)
                                    {
                                        var src = (byte*)&ptr->MaskUnit3;
                                        var dst = (byte*)&ptr2->MaskUnit3;
                                        if (!UnsafeExtension.Compare(src, dst, sizeof(MaskUnitParameters)))
                                            return false;
                                    }
                                }
                            }
                            if ((ef1.MaskFlags & MultiMaskFlags.EnableMask4) != 0)
                            {
                                if (ef1._texture4 != ef2._texture4)
                                    return false;
                                unsafe
                                {
                                    fixed (DefaultProgramParams* ptr = &ef1._parameters)
                                    fixed (DefaultProgramParams* ptr2 = &ef2._parameters)
                                    {
                                        var src = (byte*)&ptr->MaskUnit4;
                                        var dst = (byte*)&ptr2->MaskUnit4;
                                        if (!UnsafeExtension.Compare(src, dst, sizeof(MaskUnitParameters)))
                                            return false;
                                    }
                                }
                            }
                            return true;
                        }
                        return false;
                    };
                if ((ColorOffset.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ColorF.EqualsRgb(ref ef1._parameters.Color, ref ef2._parameters.Color);
                if ((Brightness.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.X == ef2._parameters.ColorAdjust.X;
                if ((Contrast.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.Z == ef2._parameters.ColorAdjust.Z;
                if ((Saturation.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.Y == ef2._parameters.ColorAdjust.Y;
                if ((Hue.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._parameters.ColorAdjust.W == ef2._parameters.ColorAdjust.W;
                if ((VertexColor.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1.TextureFunction == ef2.TextureFunction;
                if ((YuvConversion.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._u == ef2._u;
                // The bi-planar feature, like YuvConversion, compares only the U texture
                // reference.
                if ((Yuv420BiPlanar.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => ef1._u == ef2._u;
                // ExternalTexture always passes, so it fills its entry without changing the
                // outcome.
                if ((ExternalTexture.InterfaceMask & implementedInterfaceMask) != 0)
                    result[idx++] = (ef1, ef2) => true;
                Dict2.TryAdd(implementedInterfaceMask, result);
            }
            return result;
        }
    }
}
