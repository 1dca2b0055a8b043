/*
 * Plain classes that PodReader creates with new() and fills with one public field per recognized
 * tag. Any field whose tag never appears keeps its default: null, 0 or a zeroed struct. The arrays
 * on PodScene are sized by count tags and filled in order as entity blocks arrive. The slot index
 * is kept in TextureCount, NodeCount or the internal Iterator.
 */
using System;
namespace Evtero.Resource.Pod
{
    public class Data
    {
        public DataType Type;
        public uint NumComponents;
        public uint Stride;
        public byte[] DataArray;
    }

    public class Texture
    {
        public string Name;
    }

    public class Mesh
    {
        public uint NumVertices;
        public uint NumFaces;
        public uint NumUvwChannels;
        public uint NumStrips;

        public MeshType MeshType;

        public Data VertexIndices;
        public Data Vertices;
        public Data Normals;
        public Data Tangent;
        public Data Uvw;
        public Data Colors;

        public Matrix4D Unpack;
        /// <summary>
        /// Raw payload bytes of the interleaved-data tag, read directly with no Data header of
        /// type, components or stride around them.
        /// </summary>
        public byte[] InterleavedData;
    }

    public class Camera
    {
        public uint TargetIndex;
        public float FieldOfView;
        public float Near;
        public float Far;
    }

    public class Light
    {
        public uint TargetIndex;
        public Color3 Color;
        public LightType Type;
        public float ConstantAtt;
        public float LinearAtt;
        public float QuadAtt;
        public float SpotCutoff;
        public float SpotExp;
    }
	
    public class Material
    {
        public string Name;

        /// <summary>
        /// Texture indices are read as signed ints, unlike the unsigned target indices on Camera
        /// and Light.
        /// </summary>
        public int DiffuseTextureIndex;
        public int NormalTextureIndex;
        public int AmbientTextureIndex;
        public int SpecularColorTextureIndex;
        public int SpecularLevelTextureIndex;
        public int ReflectionTextureIndex;

        public float Opacity;
        public float Shininess;

        public Color3 AmbientColor;
        public Color3 DiffuseColor;
        public Color3 SpecularColor;

        public BlendValue SrcColorBlendFactor;
        public BlendValue SrcAlphaBlendFactor;
        public BlendValue DstColorBlendFactor;
        public BlendValue DstAlphaBlendFactor;
        public BlendOperation ColorBlendOperation;
        public BlendOperation AlphaBlendOperation;

        public MaterialFlags Flags;
    }

    public class Node
    {
        public int Index;
        public string Name;

        public int MaterialIndex;
        public int ParentIndex;
        public int AnimationFlags;

        public Vector3D[] Positions;
        public Rotation[] Rotations;
        public Scale[] Scales;
        public Matrix4D[] Matrices;
    }

    public class PodScene
    {
        public Color3 ClearColor;
        public Color3 AmbientColor;

        /// <summary>
        /// Running count of textures read, which is also the next free slot in Textures. It stays
        /// below Textures.Length if fewer texture blocks arrive than the count tag announced.
        /// </summary>
        public uint TextureCount;
        public Texture[] Textures;
        public Mesh[] Meshes;
        public Camera[] Cameras;
        public Light[] Lights;
        public Material[] Materials;

        /// <summary>
        /// Stored from its tag only; nothing on the scene is sized or filled from it.
        /// </summary>
        public uint MeshNodeCount;
        /// <summary>
        /// Running count and next free slot for Nodes, updated directly by the scene handler.
        /// </summary>
        public uint NodeCount;
        public Node[] Nodes;

        public SceneFlags Flags;

        /// <summary>
        /// Parse-time slot counters for meshes, lights, cameras and materials. Being internal, they
        /// can't be seen outside the assembly, though the public arrays they index can.
        /// </summary>
        internal EntityIterator Iterator;
    }

    public class PodResource
    {
        public string Version;
        public string ExportOptions;
        public string History;

        public PodScene Scene;
    }

    public static class PodVersion
    {
        public const string Text = "AB.POD.2.0";
    }
}
