/*
 * Declares the on-disk shapes the reader works with: the Tag header and its identifier constants,
 * the packed value structs that are read by reinterpreting raw bytes, and the enums that raw uints
 * are cast into. Structs marked Sequential with Pack = 1 have no padding. So sizeof matches the
 * byte count in the stream, and a pointer cast reads each field at its offset. Tag identifiers are
 * grouped in thousands by the block they belong to, and EndMask turns any block identifier into
 * that block's end tag.
 */
using System;
using System.Runtime.InteropServices;
namespace Evtero.Resource.Pod
{
    /// <summary>
    /// The bits combine: Position | Rotation is 3, and Position | Rotation | Scale | Matrix is 15.
    /// </summary>
    [Flags]
    public enum AnimationFlags
    {
        None = 0,
        Position = 1,
        Rotation = 2,
        Scale = 4,
        Matrix = 8
    }

    public enum BlendOperation
    {
        Add = 0x8006,
        Min = 0x8007,
        Max = 0x8008,
        Subtract = 0x800A,
        ReverseSubtract = 0x800B,
        // The same value under the name the Pod builder uses.
        BlendEquationEXT = Add
    }

    [Flags]
    public enum BlendValue
    {
        Zero = 0x0,
        One = 0x1,
        ScrColor = 0x300,
        OneMinusSrcColor = 0x301,
        SrcAlpha = 0x302,
        OneMinusSrcAlpha = 0x303,
        DstAlpha = 0x304,
        OneMinusDstAlpha = 0x305,
        DstColor = 0x306,
        OneMinusDstColor = 0x307,
        // The same value under the name the Pod builder uses.
        SrcColor = ScrColor
    }

    /// <summary>
    /// Three 4-byte floats with no padding, 12 bytes in all, matching what ReadColor3 copies.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Color3
    {
        public float R;
        public float G;
        public float B;
    }
    
    public enum DataType
    {
        Float = 1,
        UnsignedShort = 3,
        Argb = 5,
        // The names the Pod builder uses: 32-bit floats, and half floats (type 19 of the format).
        Float32 = Float,
        Float16 = 19,
    }

    /// <summary>
    /// Each member is the next free slot in its scene array, and after parsing it is also the
    /// number of entries read.
    /// </summary>
    internal struct EntityIterator
    {
        public uint MeshCount;  
        public uint LightCount;
        public uint CameraCount;
        public uint MaterialCount;
    }

    public enum LightType
    {
        Point = 0,
        Directional = 1,
        Spot = 2,
        None = 0xff,
        // The Pod builder's name for the point light, which it lights the whole model with.
        Ambient = Point
    }

    [Flags]
    public enum MaterialFlags
    {
        None = 0,
        BlendEnabled = 1,
        // The same flag under the name the Pod builder uses.
        Blending = BlendEnabled
    }

    public enum MeshType
    {
        Triangles = 0,
        // The same value under the name the Pod builder uses.
        Faces = Triangles
    }

    /// <summary>
    /// A packed Vector3D followed by a float; ReadRotationArray divides the payload length by this
    /// struct's size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct Rotation
    {
        public Vector3D Xyz;
        public float W;
    }

    /// <summary>
    /// Packed, so its size is exactly two Vector3D plus one float, and that size sets how many
    /// entries ReadScaleArray makes from a payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct Scale
    {
        public Vector3D Xyz;
        public Vector3D Xyz_axis;
        public float Stretch;
    }

    [Flags]
    public enum SceneFlags
    {
        None = 0,
        Fixed16 = 1
    }

    /// <summary>
    /// The 8-byte header of two uints that precedes every payload. ReadBlock reads it straight into
    /// a byte buffer and views it through a Tag pointer. The const members add nothing to its size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public unsafe struct Tag
    {
        /// <summary>
        /// Setting the high bit on a block's identifier marks that block's end; for example, Mesh
        /// 2012 | EndMask is 0x800007DC, and the root block's end is 0x80000000.
        /// </summary>
        public const uint EndMask = 0x80000000;

        public const uint Version = 1000;
        public const uint Scene = 1001;
        public const uint ExportOptions = 1002;
        public const uint History = 1003;

        public const uint ClearColor = 2000;
        public const uint AmbientColor = 2001;
        /// <summary>
        /// Count tags: PodReader allocates the matching scene array from their uint payload.
        /// </summary>
        public const uint NumCameras = 2002;
        public const uint NumLight = 2003;
        public const uint NumMeshes = 2004;
        public const uint NumNodes = 2005;
        public const uint NumMesheNodes = 2006;
        public const uint NumTextures = 2007;
        public const uint NumMaterials = 2008;
        /// <summary>
        /// Entity tags that open nested blocks, each closed by its own identifier combined with
        /// EndMask.
        /// </summary>
        public const uint Camera = 2010;
        public const uint Light = 2011;
        public const uint Mesh = 2012;
        public const uint Node = 2013;
        public const uint Texture = 2014;
        public const uint Material = 2015;
        public const uint SceneFlags = 2016;

        public const uint MaterialName = 3000;
        public const uint DiffuseTextureIndex = 3001;
        public const uint MaterialOpacity = 3002;
        public const uint MaterialAmbientColor = 3003;
        public const uint MaterialDiffuseColor = 3004;
        public const uint MaterialSpecularColor = 3005;
        public const uint MaterialShininess = 3006;
        public const uint AmbientTextureIndex = 3009;
        public const uint SpecularColorTextureIndex = 3010;
        public const uint SpecularLevelTextureIndex = 3011;
        public const uint BumpMapTextureIndex = 3012;
        public const uint ReflectionTextureIndex = 3016;

        public const uint BlendingRgbSourceValue = 3018;
        public const uint BlendingAlphaSourceValue = 3019;
        public const uint BlendingRgbDestinationValue = 3020;
        public const uint BlendingAlphaDestinationValue = 3021;
        public const uint BlendingRgbOperation = 3022;
        public const uint BlendingAlphaOperation = 3023;

        public const uint MaterialFlags = 3026;

        public const uint TextureName = 4000;

        public const uint NodeIndex = 5000;
        public const uint NodeName = 5001;
        public const uint MaterialIndex = 5002;
        public const uint ParentIndex = 5003;
        public const uint AnimationFlags = 5012;
        public const uint AnimationPositionIndex = 5013;
        public const uint AnimationPosition = 5007;
        public const uint AnimationRotation = 5008;
        public const uint AnimationScale = 5009;
        public const uint AnimationMatrix = 5011;

        public const uint NumVertices = 6000;
        public const uint NumFaces = 6001;
        public const uint NumUvwChannels = 6002;
        /// <summary>
        /// These per-vertex tags open nested Data blocks whose inner tags are in the 9000 range.
        /// </summary>
        public const uint VertexIndices = 6003;
        public const uint NumStrips = 6005;
        public const uint Vertices = 6006;
        public const uint Normals = 6007;
        public const uint Tangent = 6008;
        public const uint Uvw = 6010;
        public const uint Colors = 6011;
        /// <summary>
        /// Unlike its neighbours, this tag carries a raw byte payload rather than a nested block.
        /// </summary>
        public const uint InterleavedData = 6014;
        public const uint UnpackMatrix = 6020;
        public const uint MeshType = 6021;

        public const uint LightTargetIndex = 7000;
        public const uint LightColor = 7001;
        public const uint LightType = 7002;
        public const uint ConstantAtt = 7003;
        public const uint LinearAtt = 7004;
        public const uint QuadAtt = 7005;
        public const uint SpotCutoff = 7006;
        public const uint SpotExp = 7007;

        public const uint CameraTargetIndex = 8000;
        public const uint FieldOfView = 8001;
        public const uint Far = 8002;
        public const uint Near = 8003;

        public const uint DataType = 9000;
        public const uint NumComponents = 9001;
        public const uint Stride = 9002;
        public const uint Data = 9003;
        
        /// <summary>
        /// Identifier comes first, then the payload byte count that ReadBlock seeks past for tags a
        /// handler doesn't take.
        /// </summary>
        public uint Identifier;
        public uint Length;
    }
}
