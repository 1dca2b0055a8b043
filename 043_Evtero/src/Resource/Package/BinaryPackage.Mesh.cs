/*
 * Builds mesh resources from package records by index. Each record's int arrays are resolved
 * through GetIntArray into positions in shared sections, and the records at those positions are
 * gathered into new arrays. ReadMeshFrames and ReadSkinnedMesh do the gathering, and both use
 * ReadFrames to build the per-frame vectors. The textured variants read the same record again to
 * take its texture name from _strings.
 */
using Evtero.Graphics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;
using Evtero.Resource.Mesh;
using Evtero.Resource.SkinnedMesh;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    /// <summary>
    /// Textured 2D meshes of a package: a MeshData record lists its 16-bit indices, its vertices
    /// (records of the vertex section) and its animation frames, each frame an int array of the
    /// positions (or texture coordinates) of every vertex in the vector section. Skinned meshes
    /// list their skinned and bone vertices the same way.
    /// </summary>
    public unsafe partial class BinaryPackage
    {
        private MeshFrames<ushort, VertexPosition2DTexture> ReadMeshFrames(int index)
        {
            var data = Section<MeshData>(SectionFetcher.MeshSection)[index];
            var vertexIndices = GetIntArray(data.VertexIndicesIndex);
            var vertexRecords = Section<VertexPosition2DTexture>(SectionFetcher.MeshVertexSection);
            var vertices = new VertexPosition2DTexture[vertexIndices.Length];
            // Gathers by index: vertexIndices [7, 2] put vertex record 7 first and record 2
            // second. Records may repeat.
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = vertexRecords[vertexIndices[i]];
            // The index array goes through ToShortArray to match IndexSize.UnsignedShort.
            var mesh = new Mesh<ushort, VertexPosition2DTexture>((PrimitiveType)data.PrimitiveType, IndexSize.UnsignedShort,
                LayoutPosition2DTexture.Description, GetIntArray(data.IndicesIndex).ToShortArray(), vertices);
            // Position frames and texture coordinate frames are built by the same two-level
            // lookup.
            return new MeshFrames<ushort, VertexPosition2DTexture>(mesh, ReadFrames(data.PositionFramesIndicesIndex), ReadFrames(data.UvFramesIndicesIndex));
        }

        private TexturedMeshResource<ushort, VertexPosition2DTexture> ReadTexturedMesh(int index)
        {
            // The record is read here only for its texture name; ReadMeshFrames reads it again by
            // the same index.
            var data = Section<MeshData>(SectionFetcher.MeshSection)[index];
            return new TexturedMeshResource<ushort, VertexPosition2DTexture>(_strings[data.TextureNameIndex], ReadMeshFrames(index));
        }

        private Graphics.SkinnedMesh ReadSkinnedMesh(int index)
        {
            var data = Section<SkinnedMeshData>(SectionFetcher.SkinnedMeshSection)[index];
            return new Graphics.SkinnedMesh
            {
                PrimitiveType = (PrimitiveType)data.PrimitiveType,
                Indices = GetIntArray(data.IndicesIndex).ToShortArray(),
                SkinnedVertices = Records<SkinnedVertex>(SectionFetcher.SkinnedVertexSection, data.SkinnedVertexIndicesIndex),
                BoneVertices = Records<BoneVertex>(SectionFetcher.BoneVertexSection, data.BoneVertexIndicesIndex),
                PositionFrames = ReadFrames(data.PositionFramesIndicesIndex),
                UvFrames = ReadFrames(data.UvFramesIndicesIndex),
            };
        }

        private TexturedSkinnedMeshResource ReadTexturedSkinnedMesh(int index)
        {
            var data = Section<SkinnedMeshData>(SectionFetcher.SkinnedMeshSection)[index];
            return new TexturedSkinnedMeshResource(_strings[data.TextureNameIndex], ReadSkinnedMesh(index));
        }

        /// <summary>
        /// The same gather as for mesh vertices, for any record type: result[i] is the section
        /// record named by the i-th entry of the int array.
        /// </summary>
        private T[] Records<T>(int section, uint indicesIndex) where T : struct
        {
            var indices = GetIntArray(indicesIndex);
            var records = Section<T>(section);
            var result = new T[indices.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = records[indices[i]];
            return result;
        }

        /// <summary>
        /// Uses two levels of int arrays. framesIndex names an array of array indices, one per
        /// frame, and each of those names vector indices. If array framesIndex holds [12, 13] and
        /// array 12 holds [0, 4, 4], frame 0 is vectors 0, 4 and 4. Frames are not checked against
        /// the vertex count or against each other's length.
        /// </summary>
        private Vector2D[][] ReadFrames(uint framesIndex)
        {
            var frames = GetIntArray(framesIndex);
            var vectors = Section<Vector2D>(SectionFetcher.Vector2DSection);
            var result = new Vector2D[frames.Length][];
            for (int f = 0; f < result.Length; f++)
            {
                var points = GetIntArray((uint)frames[f]);
                result[f] = new Vector2D[points.Length];
                for (int i = 0; i < points.Length; i++)
                    result[f][i] = vectors[points[i]];
            }
            return result;
        }
    }
}
