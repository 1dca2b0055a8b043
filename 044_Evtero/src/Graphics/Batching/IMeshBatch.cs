/*
 * Declares a mesh batch: members to begin, to begin or prepare a batch for a primitive type,
 * texture and index and vertex counts, and to add indexed meshes in four vertex layouts or a
 * skinned mesh with bone transforms.
 */
namespace Evtero.Graphics.Batching
{
    public interface IMeshBatch
    {
        void Begin();
        
        void BeginBatch(
            PrimitiveType primitiveType,
            Texture2D texture,
            int indicesCount,
            int verticesCount);

        void PrepareNextBatch(
            PrimitiveType primitiveType,
            Texture2D texture,
            int indicesCount,
            int verticesCount);

        /// <summary>
        /// Every AddMesh overload takes the same position, origin, transform and color by ref,
        /// which passes them by reference rather than by value on each call.
        /// </summary>
        void AddMesh(
            ushort[] indexArray,
            Vector2D[] vertexArray,
            ref Vector2D dest,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddMesh(
            ushort[] indexArray,
            VertexPosition2DColor[] vertexArray,
            ref Vector2D dest,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddMesh(
            ushort[] indexArray,
            VertexPosition2DColorTexture[] vertexArray,
            ref Vector2D dest,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddMesh(
            ushort[] indexArray,
            VertexPosition2DTexture[] vertexArray,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);
        
        /// <summary>
        /// The mesh comes by in, so it is read-only to the callee.
        /// </summary>
        void AddSkinnedMesh(
            in RenderSkinnedMesh mesh,
            TransformOrigin2D[] boneModels,
            ref Color color);
    }
}
