/*
 * Declares the fixed record layouts of package data as plain structs with no behavior. Each uses
 * sequential layout with Pack = 4, so fields sit in declaration order and none is aligned beyond 4
 * bytes; changing a field's type or order moves every later field. Links between records are
 * stored as integers rather than object references, so resolving them is left to whatever reads
 * the records. Several records nest another record as their first field and so share its leading
 * bytes. Three emitter layouts coexist with different field orders, and a reader must use the one
 * that matches the data.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct ActionBindingData
    {
        public uint NodeIndex;
        public uint NameIndex;
        public uint ActionIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ActionConnectionData
    {
        public uint NodeIndex;
        public uint ActionIndex;
        public uint MemberIndex;
    }

    /// <summary>
    /// RuleData comes first, so this record begins with the same bytes as a RuleData and
    /// ChildrenIndicesIndex follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AllRuleData
    {
        public RuleData RuleData;
        public uint ChildrenIndicesIndex;
    }

    /// <summary>
    /// Pairs an element count with an offset, both signed 32-bit, 8 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ArrayData
    {
        public int Count;
        public int Offset;
    }

    /// <summary>
    /// Eight single-byte fields with nothing wider make this exactly 8 bytes with no padding;
    /// Enable is a byte, not a bool.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct BlendData
    {
        public byte Enable;
        public byte BlendFunction;
        public byte BlendAlphaFunction;
        public byte SourceBlendFactor;
        public byte SourceAlphaBlendFactor;
        public byte DestinationBlendFactor;
        public byte DestinationAlphaBlendFactor;
        public byte ColorWriteMask;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct BlendPositionBindingData
    {
        public uint BlendPositionModelIndex;
        public uint ParticleNodeIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct BlendTransformBindingData
    {
        public uint BlendNodeIndex;
        public uint TargetIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct BoneBindingData
    {
        public uint SkinnerNodeIndex;
        public uint BoneNodeIndicesIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CameraNodeBindingData
    {
        public uint ViewNodeIndex;
        public uint CameraNodeIndex;
    }

    /// <summary>
    /// It starts with the 12-byte NodeData, so ChildrenIndicesIndex sits at offset 12 and the
    /// record is 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ContainerNodeData
    {
        public NodeData NodeData;
        public uint ChildrenIndicesIndex;
    }

    /// <summary>
    /// 12 bytes, with NameIndex, Size and Offset at offsets 0, 4 and 8.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct DataDecription
    {
        public uint NameIndex;
        public uint Size;
        public uint Offset;
    }

    /// <summary>
    /// The four leading bytes fill offsets 0 to 3, so ReferenceValue starts at 4 with no padding,
    /// the masks sit at 8 and 12, and the last four bytes take 16 to 19, for 20 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DepthStencilData
    {
        public byte DepthEnable;
        public byte DepthWriteEnable;
        public byte DepthFunction;
        public byte StencilEnable;
        public int ReferenceValue;
        public uint StencilMask;
        public uint StencilWriteMask;
        public byte Fail;
        public byte ZFail;
        public byte ZPass;
        public byte StencilFunction;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DirectionLightNodeBindingData
    {
        public uint DirectionLightNodeIndex;
        public uint MultiLightModelNodeIndex;
    }

    /// <summary>
    /// All three fields are signed ints, unlike the uint fields of the binding records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DiscreteActionData
    {
        public int ValueType;
        public int ValueIndex;
        public int Duration;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EffectData
    {
        public uint EffectIndicesIndex;
        public uint NodeIndex;
    }

    /// <summary>
    /// The eight reserved floats hold Angle and every later field at fixed offsets; removing or
    /// reordering them shifts all of those fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EmitterData
    {
        public int ParticleLimit;
        public int InitialParticleCount;
        public float Duration;
        public float EmissionRate;
        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public Vector2D DirectionOrigin;
        public Vector2D MagneticPoint;
        public float MagneticForce;
        public float Viscosity;
        public Vector2D Gravity;
        public float reserved1;
        public float reserved2;
        public float reserved3;
        public float reserved4;
        public float reserved5;
        public float reserved6;
        public float reserved7;
        public float reserved8;
        public float Angle;
        public float AngleVariance;
        public float Speed;
        public float SpeedVariance;
        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;
        public bool Loopback;
    }
    
    /// <summary>
    /// Differs from EmitterData: ParticleLimit is still first, but EmitterFunction and
    /// EmitProbability come before Duration and the fields after Gravity differ, so one layout
    /// cannot be read as the other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EmitterData2
    {
        public int ParticleLimit;
        public int EmitterFunction;
        public int InitialParticleCount;
        public float EmitProbability;
        public float Duration;
        public float StartEmitTimePercent;
        public float EndEmitTimePercent;
        public float EmissionRate;
        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public Vector2D DirectionOrigin;
        public Vector2D MagneticPoint;
        public float MagneticForce;
        public float SizeInheritance;
        public Vector2D Gravity;
        public Vector2D Wind;
        public Vector2D BlendPosition;
        public float BlendAlphaMultiplier;
        public float CircleEmitterRadius;
        public int GridColumnCount;
        public int GridRowCount;
        public int GridEmitterWidth;
        public int GridEmitterHeight;
        public float AirResistance;
        public float SpeedInheritance;
        public float ColorInheritance;
        public float LifeTime;
        public float LifeTimeVariance;
        public float Angle;
        public float AngleVariance;
        public float Speed;
        public float SpeedVariance;
        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;
        /// <summary>
        /// Name references here are signed ints, while ParticleLayerData stores its SpriteNameIndex
        /// as uint.
        /// </summary>
        public int SpriteNameIndex;
        public int ColorMaskNameIndex;
        public float TurbulenceAffectPosition;
        public float TurbulenceAffectSize;
        public float TurbulenceFadeInTime;
        public int TurbulenceMapNameIndex;
        public int TurbulenceAreaIndex;
        public bool Loopback;
    }

    /// <summary>
    /// Another order again: Duration comes first, ParticleLimit third, and there is no Loopback, so
    /// records in this layout do not read correctly as either newer emitter struct.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct EmitterDataLegacy
    {
        public float Duration;
        public int InitialParticleCount;
        public int ParticleLimit;
        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public Vector2D DirectionOrigin;
        public Vector2D MagneticPoint;
        public float MagneticForce;
        public float Viscosity;
        public Vector2D Gravity;
        /// <summary>
        /// Each edge value is followed by its bounce value, for left, right, top and bottom in
        /// turn.
        /// </summary>
        public float LeftEdge;
        public float LeftEdgeBounce;
        public float RightEdge;
        public float RightEdgeBounce;
        public float TopEdge;
        public float TopEdgeBounce;
        public float BottomEdge;
        public float BottomEdgeBounce;
        public float Angle;
        public float AngleVariance;
        public float LifeTime;
        public float LifeTimeVariance;
        public float EmissionRate;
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
        public Vector2D StartSize;
        public Vector2D StartSizeVariance;
        public Vector2D EndSize;
        public Vector2D EndSizeVariance;
        public ColorF StartColor;
        public ColorF StartColorVariance;
        public ColorF EndColor;
        public ColorF EndColorVariance;
        public float StartFrame;
        public float StartFrameVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;
    }

    /// <summary>
    /// Three uints, 12 bytes; being unsigned, Length has no negative values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct FileHeader
    {
        public uint FourCC;
        public uint Length;
        public uint Crc32;
    }

    /// <summary>
    /// Only LineHeight and BaseLine are signed; the other four fields are uint, 24 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GlyphMapData
    {
        public uint NameIndex;
        public int LineHeight;
        public int BaseLine;
        public uint TextureNameIndex;
        public uint GlyphsIndicesIndex;
        public uint KerningsIndicesIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GpuStateBindingData
    {
        public uint StateIndex;
        public uint NodeIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HitTesterActionData
    {
        public int Duration;
        public uint Active;
        public uint Edge;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HitTesterBindingData
    {
        public uint FilterIndex;
        public uint ActionIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ImageHitTesterData
    {
        public uint ImageNameIndex;
        public uint TransformNodeIndex;
        public uint FilterNodeIndex;
        public uint Edge;
    }

    /// <summary>
    /// It begins with the 16-byte LinearInterpolateActionData, so InterpolateType sits at offset 16
    /// and the record is 32 bytes; the leading 16 bytes read as the linear record.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct InterpolateActionData
    {
        public LinearInterpolateActionData InterpolateData;
        public int InterpolateType;
        public uint ControlPointsIndicesIndex;
        public int TimeFunctionType;
        public uint TimeFunctionParametersIndicesIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct InverseKinematic2BindingData
    {
        public uint IkNodeIndex;
        public uint TargetIndex;
        public uint Bone2Index;
    }

    /// <summary>
    /// Same first three fields as InverseKinematic2BindingData plus Bone3Index at offset 12, so 16
    /// bytes versus 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct InverseKinematic3BindingData
    {
        public uint IkNodeIndex;
        public uint TargetIndex;
        public uint Bone2Index;
        public uint Bone3Index;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LayoutContentBindingData
    {
        public uint LayoutElementNodeIndex;
        public uint LayoutContentNodeIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LayoutElementBindingData
    {
        public uint LayoutGroupNodeIndex;
        public uint LayoutElementNodeIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LightMapNodeBindingData
    {
        public uint LightTransformNodeIndex;
        public uint LightMapRenderTransformNodeIndex;
        public uint LightMapNodeIndex;
    }

    /// <summary>
    /// Four signed ints, 16 bytes; start and end values are given by index rather than inline.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct LinearInterpolateActionData
    {
        public int ValueType;
        public int StartValueIndex;
        public int EndValueIndex;
        public int Duration;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MagneticPointBindingData
    {
        public uint MagneticPointModelIndex;
        public uint ParticleNodeIndex;
    }

    /// <summary>
    /// Eleven uints, 44 bytes; Shininess is stored as a uint like the other fields.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct MaterialData
    {
        public uint DiffuseNameIndex;
        public uint NormalNameIndex;
        public uint SpecularColorNameIndex;
        public uint ReflectionNameIndex;
        public uint BlendIndex;
        public uint SamplerIndex;
        public uint AmbientColorIndex;
        public uint DiffuseColorIndex;
        public uint SpecularColorIndex;
        public uint Shininess;
        public uint IndicesArrayIndex;
    }

    /// <summary>
    /// PrimitiveType is signed here but uint in MeshHeaderData.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct MeshData
    {
        public uint NameIndex;
        public uint TextureNameIndex;
        public int PrimitiveType;
        public uint IndicesIndex;
        public uint VertexIndicesIndex;
        public uint PositionFramesIndicesIndex;
        public uint UvFramesIndicesIndex;
    }

    /// <summary>
    /// DoOnInterrupt is a 4-byte int rather than a bool, so its size stays 4 under any marshaling.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct MethodActionData
    {
        public int DoOnInterrupt;
        public uint ValueTypesIndices;
        public uint ValuesIndices;
    }

    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct MethodData
    {
        public uint NameIndex;
        public uint ValueTypesIndices;
    }

    /// <summary>
    /// 12 bytes; NodeTypeIndex is signed while the other two fields are uint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct NodeData
    {
        public int NodeTypeIndex;
        public uint PropertiesIndicesIndex;
        public uint ValuesIndicesIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct NodeTypeData
    {
        public int NodeType;
        public uint PropertiesIndicesIndex;
        public uint MethodsIndicesIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct OnEnterConnectionData
    {
        public uint StateIndex;
        public uint ActionIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct OnTransitionConnectionData
    {
        public uint TransitionIndex;
        public uint ActionIndex;
    }

    /// <summary>
    /// RuleData first, then three uint fields, sharing its leading bytes with AllRuleData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParameterRuleData
    {
        public RuleData RuleData;
        public uint ParameterTypesIndices;
        public uint ParameterIndices;
        public uint ComparersIndices;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParentModelBindingData
    {
        public uint ParentModelNodeIndex;
        public uint NodeIndex;
    }

    /// <summary>
    /// ParticlesFlags is a long at offset 8; Pack 4 would cap its alignment at 4, but 8 is already
    /// aligned, so the record is 40 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParticleLayerData
    {
        public uint EmitterIndex;
        public uint Capacity;
        public long ParticlesFlags;
        public uint SpriteNameIndex;
        public uint ColorMaskNameIndex;
        /// <summary>
        /// BirthIndex, DeathIndex and KeyFramesIndicesIndex are signed, while the record's other
        /// index fields are uint.
        /// </summary>
        public int BirthIndex;
        public int DeathIndex;
        public int KeyFramesIndicesIndex;
        public uint IndicesArrayIndex;
    }
}
