
/*
 * Gives IMeshBatch by-value overloads of AddMesh and AddSkinnedMesh, so callers can pass
 * expressions and temporaries, which cannot be passed by ref. Each overload receives its arguments
 * as parameter copies and forwards references to those copies to the matching interface method.
 * The vertex array's element type decides which interface overload is chosen.
 */
namespace Evtero.Graphics.Batching
{
    public static class MeshBatchExtension
    {
        public static void AddMesh(this IMeshBatch meshBatch, ushort[] indexArray, Vector2D[] vertexArray, Vector2D dest, Vector2D origin, Matrix2D transform, Color color)
        {
            meshBatch.AddMesh(indexArray, vertexArray, ref dest, ref origin, ref transform, ref color);
        }

        public static void AddMesh(this IMeshBatch meshBatch, ushort[] indexArray, VertexPosition2DColor[] vertexArray, Vector2D dest, Vector2D origin, Matrix2D transform, Color color)
        {
            meshBatch.AddMesh(indexArray, vertexArray, ref dest, ref origin, ref transform, ref color);
        }

        public static void AddMesh(this IMeshBatch meshBatch, ushort[] indexArray, VertexPosition2DColorTexture[] vertexArray, Vector2D dest, Vector2D origin, Matrix2D transform, Color color)
        {
            meshBatch.AddMesh(indexArray, vertexArray, ref dest, ref origin, ref transform, ref color);
        }

        public static void AddMesh(this IMeshBatch meshBatch, ushort[] indexArray, VertexPosition2DTexture[] vertexArray, Vector2D position, Vector2D origin, Matrix2D transform, Color color)
        {
            meshBatch.AddMesh(indexArray, vertexArray, ref position, ref origin, ref transform, ref color);
        }

        /// <summary>
        /// The mesh is forwarded with in, so the interface method gets a read-only reference to
        /// this parameter copy.
        /// </summary>
        public static void AddSkinnedMesh(this IMeshBatch meshBatch, RenderSkinnedMesh mesh, TransformOrigin2D[] boneModels, Color color)
        {
            meshBatch.AddSkinnedMesh(in mesh, boneModels, ref color);
        }
    }
}
