/*
 * Registers the interfaces in a fixed order in the constructor. Each call takes the next free bit
 * and the next IntType together, so an interface's IntType equals its bit index. The two joint
 * effect classes come after all the interfaces and get an IntType but no bit. GetInterfaceBit maps
 * an interface type back to its bit for callers that know only the type.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Numbers the effect interfaces and classes: each interface gets one bit of an effect's
    /// ImplementedInterfacesMask, each effect class a dense IntType. Scene resources name an effect
    /// by its interface type and get its bit from GetInterfaceBit.
    /// </summary>
    public class EffectRegistrator
    {
        /// <summary>
        /// Every effect class reads its InterfaceMask and IntType from this instance, so these
        /// numbers are the same everywhere in the program.
        /// </summary>
        public static readonly EffectRegistrator DefaultEffectRegistrator = new EffectRegistrator();

        /// <summary>
        /// Its Count is the number of interfaces registered so far, and RegisterInterface uses that
        /// count to pick the next bit.
        /// </summary>
        private readonly Dictionary<Type, uint> _interfaceBits = new Dictionary<Type, uint>();
        private int _intTypesCount;

        /// <summary>
        /// Bits follow registration order: NullInterface is 1, BrightnessInterface 2,
        /// ContrastInterface 4, and so on up to Yuv420BiPlanarConversionInterface at 1 &lt;&lt; 23.
        /// The 24 interfaces fit in a uint.
        /// </summary>
        public readonly uint NullInterface, BrightnessInterface, ContrastInterface, SaturationInterface, HueInterface,
            VertexColorInterface, ColorOffsetInterface, MaskInterface, YuvInterface, MultitextureInterface,
            BlurInterface, MultiMaskInterface, SdfInterface, ModelViewInterface, DirectionalLightInterface,
            PointLightInterface, SpotLightInterface, MultiLightInterface, EdgeMaskInterface, DisplacementInterface,
            ExternalTextureInterface, OesConversionInterface, Yuv420BiPlanarInterface,
            Yuv420BiPlanarConversionInterface;

        /// <summary>
        /// Interfaces take IntTypes 0 to 23, Joint takes 24 and Joint2 takes 25, so IntTypesCount
        /// is 26.
        /// </summary>
        public readonly int NullIntType, BrightnessIntType, ContrastIntType, SaturationIntType, HueIntType,
            VertexColorIntType, ColorOffsetIntType, MaskIntType, YuvIntType, MultitextureIntType, BlurIntType,
            MultiMaskIntType, SdfIntType, ModelViewIntType, DirectionalLightIntType, PointLightIntType,
            SpotLightIntType, MultiLightIntType, EdgeMaskIntType, DisplacementIntType, ExternalTextureIntType,
            OesConversionIntType, Yuv420BiPlanarIntType, Yuv420BiPlanarConversionIntType, JointIntType,
            Joint2IntType;

        /// <summary>
        /// The call order fixes every number, so inserting or moving one line shifts the bit and
        /// IntType of every interface registered after it.
        /// </summary>
        public EffectRegistrator()
        {
            NullInterface = RegisterInterface(typeof(INull), out NullIntType);
            BrightnessInterface = RegisterInterface(typeof(IBrightness), out BrightnessIntType);
            ContrastInterface = RegisterInterface(typeof(IContrast), out ContrastIntType);
            SaturationInterface = RegisterInterface(typeof(ISaturation), out SaturationIntType);
            HueInterface = RegisterInterface(typeof(IHue), out HueIntType);
            VertexColorInterface = RegisterInterface(typeof(IVertexColor), out VertexColorIntType);
            ColorOffsetInterface = RegisterInterface(typeof(IColorOffset), out ColorOffsetIntType);
            MaskInterface = RegisterInterface(typeof(IMask), out MaskIntType);
            YuvInterface = RegisterInterface(typeof(IYuvConversion), out YuvIntType);
            MultitextureInterface = RegisterInterface(typeof(IMultiTexture), out MultitextureIntType);
            BlurInterface = RegisterInterface(typeof(IBlur), out BlurIntType);
            MultiMaskInterface = RegisterInterface(typeof(IMultiMask), out MultiMaskIntType);
            SdfInterface = RegisterInterface(typeof(ISdf), out SdfIntType);
            ModelViewInterface = RegisterInterface(typeof(IModelView), out ModelViewIntType);
            DirectionalLightInterface = RegisterInterface(typeof(IDirectionalLight), out DirectionalLightIntType);
            PointLightInterface = RegisterInterface(typeof(IPointLight), out PointLightIntType);
            SpotLightInterface = RegisterInterface(typeof(ISpotLight), out SpotLightIntType);
            MultiLightInterface = RegisterInterface(typeof(IMultiLight), out MultiLightIntType);
            EdgeMaskInterface = RegisterInterface(typeof(IEdgeMask), out EdgeMaskIntType);
            DisplacementInterface = RegisterInterface(typeof(IDisplacement), out DisplacementIntType);
            ExternalTextureInterface = RegisterInterface(typeof(IExternalTexture), out ExternalTextureIntType);
            OesConversionInterface = RegisterInterface(typeof(IOesConversion), out OesConversionIntType);
            Yuv420BiPlanarInterface = RegisterInterface(typeof(IYuv420BiPlanar), out Yuv420BiPlanarIntType);
            Yuv420BiPlanarConversionInterface =
                RegisterInterface(typeof(IYuv420BiPlanarConversion), out Yuv420BiPlanarConversionIntType);
            // The joint effects combine several interfaces, so they get a class number but no bit
            // of their own.
            JointIntType = _intTypesCount++;
            Joint2IntType = _intTypesCount++;
        }

        private uint RegisterInterface(Type type, out int intType)
        {
            // The bit comes from the count before the Add. With three types registered, the next
            // one gets 1 << 3 = 8.
            uint bit = 1u << _interfaceBits.Count;
            // Registering the same type twice makes Dictionary.Add throw ArgumentException.
            _interfaceBits.Add(type, bit);
            intType = _intTypesCount++;
            return bit;
        }

        /// <summary>
        /// How many effect classes have an IntType.
        /// </summary>
        public int IntTypesCount => _intTypesCount;

        /// <summary>
        /// The bit of an effect interface type; 0 for a type that is no effect interface.
        /// </summary>
        public uint GetInterfaceBit(Type type)
        {
            // The null test comes first because TryGetValue throws ArgumentNullException for a
            // null key.
            return type != null && _interfaceBits.TryGetValue(type, out uint bit) ? bit : 0;
        }
    }
}
