/*
 * Converts POD meshes into engine meshes with byte index and vertex data, one output per input in
 * the same order. Each mesh takes its index size from the stride of the POD index data, its vertex
 * layout from LayoutDescriptionBuilder, and the POD index array and interleaved vertex data as its
 * contents. Only face meshes are accepted, and they are drawn as triangle lists.
 */
namespace Evtero.Scene.Builders.Pod
{
    using System;

    using Evtero.Graphics;
    using Evtero.Graphics.Buffers;
    using Evtero.Graphics.VertexLayout;
    using Evtero.Resource.Pod;

    public static class MeshBuilder
    {
        #region Methods

        public static Mesh<byte, byte>[] BuildMeshes(Evtero.Resource.Pod.Mesh[] meshResources)
        {
            var meshes = new Mesh<byte, byte>[meshResources.Length];
            for (var i = 0; i < meshes.Length; i++)
            {
                meshes[i] = BuildMesh(meshResources[i]);
            }

            return meshes;
        }

        public static Mesh<byte, byte> BuildMesh(Evtero.Resource.Pod.Mesh meshResource)
        {
            return new Mesh<byte, byte>(
                PrimitiveType(meshResource.MeshType),
                (IndexSize)meshResource.VertexIndices.Stride,
                LayoutDescriptionBuilder.BuildLayout(meshResource),
                meshResource.VertexIndices.DataArray,
                meshResource.InterleavedData);
        }

        private static PrimitiveType PrimitiveType(MeshType type)
        {
            if (type == MeshType.Faces)
            {
                return Evtero.Graphics.PrimitiveType.TriangleList;
            }
            // Any other mesh type throws, which stops the whole mesh array build.
            throw new NotSupportedException();
        }

        #endregion
    }
}
